// Stand-in for Catel.Core 4 (not served): ServiceLocatorRegistration.
using System;

namespace Catel.IoC
{
    public class ServiceLocatorRegistration
    {
        public ServiceLocatorRegistration(Type declaringType, Type implementingType, RegistrationType registrationType)
        {
            DeclaringType = declaringType; ImplementingType = implementingType; RegistrationType = registrationType;
        }

        public Type DeclaringType { get; }
        public Type ImplementingType { get; }
        public RegistrationType RegistrationType { get; }
        internal Func<ServiceLocatorRegistration, object> Create;
        internal object Instance;
    }
}
