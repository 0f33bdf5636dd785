// Stand-in for Catel.Core's Catel.Reflection.TypeExtensions.GetMethodEx (called by EnumToBoolConverter).
using System;
using System.Reflection;

namespace Catel.Reflection
{
    public static class TypeExtensions
    {
        /// <summary>The method of this name taking exactly these parameter types; null when there is none.</summary>
        public static MethodInfo GetMethodEx(this Type type, string name, Type[] types, BindingFlags bindingFlags)
            => type.GetMethod(name, bindingFlags, null, types, null);
    }
}
