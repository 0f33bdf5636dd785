// Stand-in for Catel.Core's Catel.IoC: ServiceLocator (singleton/transient registrations) and TypeFactory
// (constructor injection: takes the public constructor with the most parameters that the given arguments
// and the registered services can fill).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Catel.IoC
{
    public enum RegistrationType { Singleton, Transient }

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

    public interface IServiceLocator
    {
        void RegisterType(Type serviceType, Type implementationType, RegistrationType registrationType = RegistrationType.Singleton);
        void RegisterType(Type serviceType, Func<ServiceLocatorRegistration, object> createServiceFunc, RegistrationType registrationType = RegistrationType.Singleton);
        void RegisterInstance(Type serviceType, object instance);
        bool IsTypeRegistered(Type serviceType);
        object ResolveType(Type serviceType);
    }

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

    public interface ITypeFactory
    {
        object CreateInstance(Type typeToConstruct);
        object CreateInstanceWithParametersAndAutoCompletion(Type typeToConstruct, params object[] parameters);
    }

    public class TypeFactory : ITypeFactory
    {
        private readonly IServiceLocator _serviceLocator;

        public TypeFactory(IServiceLocator serviceLocator)
        {
            _serviceLocator = serviceLocator;
        }

        public static ITypeFactory Default => ((ServiceLocator)ServiceLocator.Default).TypeFactory;

        public object CreateInstance(Type typeToConstruct) => CreateInstanceWithParametersAndAutoCompletion(typeToConstruct);

        public object CreateInstanceWithParametersAndAutoCompletion(Type typeToConstruct, params object[] parameters)
        {
            parameters = parameters ?? new object[] { null };
            foreach (var constructor in typeToConstruct.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var ctorParameters = constructor.GetParameters();
                if (ctorParameters.Length < parameters.Length
                    || !parameters.Select((p, i) => Accepts(ctorParameters[i].ParameterType, p)).All(ok => ok)
                    || !ctorParameters.Skip(parameters.Length).All(p => p.HasDefaultValue || _serviceLocator.IsTypeRegistered(p.ParameterType)))
                    continue;

                var arguments = ctorParameters.Select((p, i) => i < parameters.Length ? parameters[i]
                    : _serviceLocator.IsTypeRegistered(p.ParameterType) ? _serviceLocator.ResolveType(p.ParameterType) : p.DefaultValue).ToArray();
                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }

            throw new InvalidOperationException($"No public constructor of '{typeToConstruct.FullName}' can be filled from the given parameters and the registered services");
        }

        private static bool Accepts(Type parameterType, object value)
            => value == null ? !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null : parameterType.IsInstanceOfType(value);
    }

    public static class TypeFactoryExtensions
    {
        public static T CreateInstance<T>(this ITypeFactory typeFactory) => (T)typeFactory.CreateInstance(typeof(T));

        public static T CreateInstanceWithParametersAndAutoCompletion<T>(this ITypeFactory typeFactory, params object[] parameters)
            => (T)typeFactory.CreateInstanceWithParametersAndAutoCompletion(typeof(T), parameters);
    }
}
