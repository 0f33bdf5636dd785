// Stand-in for Catel.Core 4 (not served): IValidationResult.

namespace Catel.Data
{
    public interface IValidationResult
    {
        string Message { get; }
    }
}
