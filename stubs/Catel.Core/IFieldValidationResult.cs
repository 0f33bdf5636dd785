// Stand-in for Catel.Core 4 (not served): IFieldValidationResult.

namespace Catel.Data
{
    public interface IFieldValidationResult : IValidationResult
    {
        string PropertyName { get; }
    }
}
