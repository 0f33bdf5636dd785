// Stand-in for Catel.Core 4 (not served): RegistrationType.

namespace Catel.IoC
{
    public enum RegistrationType { Singleton, Transient }
}
