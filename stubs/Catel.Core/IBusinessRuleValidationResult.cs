// Stand-in for Catel.Core 4 (not served): IBusinessRuleValidationResult.

namespace Catel.Data
{
    public interface IBusinessRuleValidationResult : IValidationResult { }
}
