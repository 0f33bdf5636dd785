// Stand-in for Catel.Core 4 (not served): IServiceLocator.
using System;

namespace Catel.IoC
{
    public interface IServiceLocator
    {
        void RegisterType(Type serviceType, Type implementationType, RegistrationType registrationType = RegistrationType.Singleton);
        void RegisterType(Type serviceType, Func<ServiceLocatorRegistration, object> createServiceFunc, RegistrationType registrationType = RegistrationType.Singleton);
        void RegisterInstance(Type serviceType, object instance);
        bool IsTypeRegistered(Type serviceType);
        object ResolveType(Type serviceType);
    }
}
