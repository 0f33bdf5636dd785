// Stand-in for Catel.Core 4 (not served): ValidationContext.
using System.Collections.Generic;
using System.Linq;

namespace Catel.Data
{
    internal class ValidationContext : IValidationContext
    {
        private readonly List<IValidationResult> _errors;

        public ValidationContext(List<IValidationResult> errors) => _errors = errors;

        public bool HasErrors => _errors.Count > 0;

        public List<IValidationResult> GetErrors() => _errors.ToList();
    }
}
