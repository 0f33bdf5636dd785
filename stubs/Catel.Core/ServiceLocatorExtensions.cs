// Stand-in for Catel.Core 4 (not served): ServiceLocatorExtensions.
using System;

namespace Catel.IoC
{
    public static class ServiceLocatorExtensions
    {
        public static void RegisterType<TService, TServiceImplementation>(this IServiceLocator serviceLocator, RegistrationType registrationType = RegistrationType.Singleton)
            where TServiceImplementation : TService
            => serviceLocator.RegisterType(typeof(TService), typeof(TServiceImplementation), registrationType);

        public static void RegisterType<TService>(this IServiceLocator serviceLocator, RegistrationType registrationType = RegistrationType.Singleton)
            => serviceLocator.RegisterType(typeof(TService), typeof(TService), registrationType);

        public static void RegisterType<TService>(this IServiceLocator serviceLocator, Func<ServiceLocatorRegistration, TService> createServiceFunc, RegistrationType registrationType = RegistrationType.Singleton)
            => serviceLocator.RegisterType(typeof(TService), r => createServiceFunc(r), registrationType);

        public static void RegisterInstance<TService>(this IServiceLocator serviceLocator, TService instance)
            => serviceLocator.RegisterInstance(typeof(TService), instance);

        public static bool IsTypeRegistered<TService>(this IServiceLocator serviceLocator) => serviceLocator.IsTypeRegistered(typeof(TService));

        public static TService ResolveType<TService>(this IServiceLocator serviceLocator) => (TService)serviceLocator.ResolveType(typeof(TService));
    }
}
