// Stand-in for Catel.Core 4 (not served): BusinessRuleValidationResult.

namespace Catel.Data
{
    public class BusinessRuleValidationResult : IBusinessRuleValidationResult
    {
        private BusinessRuleValidationResult(string message) => Message = message;

        public string Message { get; }

        public static BusinessRuleValidationResult CreateError(string messageFormat, params object[] args)
            => new BusinessRuleValidationResult(args.Length == 0 ? messageFormat : string.Format(messageFormat, args));
    }
}
