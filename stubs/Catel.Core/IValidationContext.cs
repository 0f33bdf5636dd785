// Stand-in for Catel.Core 4 (not served): IValidationContext.
using System.Collections.Generic;

namespace Catel.Data
{
    public interface IValidationContext
    {
        bool HasErrors { get; }
        List<IValidationResult> GetErrors();
    }
}
