// Stand-in for Catel.Core 4 (not served): TypeFactoryExtensions.

namespace Catel.IoC
{
    public static class TypeFactoryExtensions
    {
        public static T CreateInstance<T>(this ITypeFactory typeFactory) => (T)typeFactory.CreateInstance(typeof(T));

        public static T CreateInstanceWithParametersAndAutoCompletion<T>(this ITypeFactory typeFactory, params object[] parameters)
            => (T)typeFactory.CreateInstanceWithParametersAndAutoCompletion(typeof(T), parameters);
    }
}
