/*
 * Wires the test project to the Unity container. The generic BuildUp injects dependencies into an
 * object from the shared ObjectFactory.Container, except in design mode. The nested adapters
 * expose an IUnityContainer as IIoCContainer and IIoCRegistrator, so callers can resolve and
 * register through those interfaces. The Type overload of BuildUp fills the dependency properties
 * of a static class from the container.
 */
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.Toolkit.WPF.Extensions;
using Microsoft.Practices.Unity;
using NetExam;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Dorleria.IA_Testing
{
    internal static class UnityContainerExtensions
    {
        public static T BuildUp<T>(this T obj) where T : class
        {
            // A fresh DependencyObject is used only to ask for design mode. When IsInDesignMode
            // reports true, injection is skipped and obj is returned unchanged.
            if (!new DependencyObject().IsInDesignMode())
            {
                ObjectFactory.Container.BuildUp(obj);
            }

            return obj;
        }

        /// <summary>
        /// Registers a wrapper around this same container as the IIoCContainer instance, so
        /// resolving IIoCContainer later yields a view of this container. The container is returned
        /// for chaining.
        /// </summary>
        public static IUnityContainer RegisterSelfAsIoC<T>(this T container) where T : IUnityContainer => container.RegisterInstance<IIoCContainer>(AsIoCContainer(container));

        public static IIoCContainer AsIoCContainer(this IUnityContainer container) => new IoCWrapper(container);

        public static IIoCRegistrator AsRegistrator(this IUnityContainer container) => new Registrator(container);

        /// <summary>
        /// Resolves TType once, at registration time, and registers that object as an instance.
        /// Later resolves of TType then return that same object instead of building new ones.
        /// </summary>
        public static IUnityContainer RegisterSingleton<TType>(this IUnityContainer container) where TType : class =>
            container.RegisterInstance(container.Resolve<TType>());

        #region IoC adapter
        private class IoCWrapper : IIoCContainer
        {
            private readonly IUnityContainer _container;
            
            public IoCWrapper(IUnityContainer container) => _container = container;

            public TObject Resolve<TObject>(string name) where TObject : class => (TObject)_container.Resolve(typeof(TObject), name);

            /// <summary>
            /// Resolves by the runtime type and casts the result to TIface. A type that is not
            /// assignable to TIface throws InvalidCastException here.
            /// </summary>
            public TIface Resolve<TIface>(Type type) where TIface : class => (TIface)_container.Resolve(type);

            public TObject Resolve<TObject>() where TObject : class => _container.Resolve<TObject>();

            public System.Collections.Generic.IEnumerable<TObject> ResolveAll<TObject>() where TObject : class => _container.ResolveAll<TObject>();

            /// <summary>
            /// Builds the concrete TObject and hands it back typed as its interface TIface.
            /// </summary>
            public TIface Resolve<TObject, TIface>() where TObject : class, TIface where TIface : class => (TIface)_container.Resolve<TObject>();

            TObject IIoCContainer.BuildUp<TObject>(TObject x) => _container.BuildUp<TObject>(x);
        }
        #endregion

        #region IoC Registration Implementation
        class Registrator: IIoCRegistrator
        {
            private readonly IUnityContainer _unityContainer;

            public Registrator(IUnityContainer container)
            {
                _unityContainer = container;
            }

            /// <summary>
            /// Every registration method returns this, so registrations can be chained.
            /// </summary>
            public IIoCRegistrator RegisterType(Type @from, Type to, string name)
            {
                _unityContainer.RegisterType(@from, to, name);
                return this;
            }

            public IIoCRegistrator Register<TInterface, TTargetType>(IoCLifetimeMode lifetimeMode = IoCLifetimeMode.PerResolve) where TInterface : class where TTargetType : class, TInterface
            {
                _unityContainer.RegisterType<TInterface, TTargetType>(GetLifetimeManager(lifetimeMode));
                return this;
            }

            public IIoCRegistrator Register<TInterface>(TInterface instance) where TInterface : class
            {
                _unityContainer.RegisterInstance(instance);
                return this;
            }

            /// <summary>
            /// PerResolve shares one instance within a single resolve graph, and Transient creates
            /// a new object each time. Singleton and any unlisted value keep one instance per
            /// container.
            /// </summary>
            private LifetimeManager GetLifetimeManager(IoCLifetimeMode lifetimeMode)
            {
                switch (lifetimeMode)
                {
                    case IoCLifetimeMode.PerResolve:
                        return new PerResolveLifetimeManager();
                    case IoCLifetimeMode.Transient:
                        return new TransientLifetimeManager();
                    case IoCLifetimeMode.Singleton:
                        return new ContainerControlledLifetimeManager();
                    default:
                        return new ContainerControlledLifetimeManager();
                }
            }
        }
        #endregion

        /// <summary>
        /// static class InterfaceContains [PropertiesContains], NOT MethodContains
        /// </summary>
        public static void BuildUp(this IUnityContainer container, Type staticClass)
        {
            if (container == null)
            {
                throw new NullReferenceException();
            }
            if (staticClass == null)
            {
                throw new ArgumentNullException("staticClass");
            }
            // Through reflection a C# static class appears as both abstract and sealed, so only
            // such types pass this check.
            if (!staticClass.IsClass || !staticClass.IsAbstract || !staticClass.IsSealed)
            {
                throw new ArgumentException();
            }
            // Only public static properties that are writable and carry DependencyAttribute are
            // filled; fields and methods are left alone.
            foreach (PropertyInfo propertyInfo in from x in staticClass.GetProperties(BindingFlags.Static | BindingFlags.Public)
                                                  where x.CanWrite && x.GetCustomAttributes(true).OfType<DependencyAttribute>().Any<DependencyAttribute>()
                                                  select x)
            {
                // The null target is used because the properties are static. Each property
                // receives whatever the container resolves for its declared type.
                propertyInfo.SetValue(null, container.Resolve(propertyInfo.PropertyType), null);
            }
        }
    }
}
