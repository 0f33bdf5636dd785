// Stand-in for Catel.Core 4 (not served): ServiceLocator.
using System;
using System.Collections.Generic;

namespace Catel.IoC
{
    public class ServiceLocator : IServiceLocator
    {
        private readonly Dictionary<Type, ServiceLocatorRegistration> _registrations = new Dictionary<Type, ServiceLocatorRegistration>();

        public ServiceLocator()
        {
            TypeFactory = new TypeFactory(this);
            RegisterInstance(typeof(IServiceLocator), this);
            RegisterInstance(typeof(ITypeFactory), TypeFactory);
        }

        public static IServiceLocator Default { get; } = new ServiceLocator();

        internal ITypeFactory TypeFactory { get; }

        public void RegisterType(Type serviceType, Type implementationType, RegistrationType registrationType = RegistrationType.Singleton)
        {
            Add(new ServiceLocatorRegistration(serviceType, implementationType, registrationType));
        }

        public void RegisterType(Type serviceType, Func<ServiceLocatorRegistration, object> createServiceFunc, RegistrationType registrationType = RegistrationType.Singleton)
        {
            Add(new ServiceLocatorRegistration(serviceType, serviceType, registrationType) { Create = createServiceFunc });
        }

        public void RegisterInstance(Type serviceType, object instance)
        {
            Add(new ServiceLocatorRegistration(serviceType, instance.GetType(), RegistrationType.Singleton) { Instance = instance });
        }

        public bool IsTypeRegistered(Type serviceType)
        {
            lock (_registrations) return _registrations.ContainsKey(serviceType);
        }

        public object ResolveType(Type serviceType)
        {
            lock (_registrations)
            {
                if (!_registrations.TryGetValue(serviceType, out var registration))
                {
                    // as Catel (CanResolveNonAbstractTypesWithoutRegistration): a class that is not registered is constructed
                    if (serviceType.IsClass && !serviceType.IsAbstract) return TypeFactory.CreateInstance(serviceType);
                    // An unregistered interface or abstract type gives InvalidOperationException
                    // in this stub, where Catel throws its own TypeNotRegisteredException.
                    throw new InvalidOperationException($"The type '{serviceType.FullName}' is not registered");
                }
                if (registration.Instance != null) return registration.Instance;
                var instance = registration.Create != null
                    ? registration.Create(registration)
                    : TypeFactory.CreateInstance(registration.ImplementingType);
                if (registration.RegistrationType == RegistrationType.Singleton) registration.Instance = instance;
                return instance;
            }
        }

        private void Add(ServiceLocatorRegistration registration)
        {
            lock (_registrations) _registrations[registration.DeclaringType] = registration;
        }
    }
}
