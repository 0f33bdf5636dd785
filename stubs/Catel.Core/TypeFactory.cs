// Stand-in for Catel.Core 4 (not served): TypeFactory.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Catel.IoC
{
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
}
