// Stand-in for Catel.Core 4 (not served): FieldValidationResult.

namespace Catel.Data
{
    public class FieldValidationResult : IFieldValidationResult
    {
        private FieldValidationResult(string propertyName, string message)
        {
            PropertyName = propertyName; Message = message;
        }

        public string PropertyName { get; }
        public string Message { get; }

        public static FieldValidationResult CreateError(PropertyData property, string message) => new FieldValidationResult(property.Name, message);
    }
}
