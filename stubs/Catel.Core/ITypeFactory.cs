// Stand-in for Catel.Core 4 (not served): ITypeFactory.
using System;

namespace Catel.IoC
{
    public interface ITypeFactory
    {
        object CreateInstance(Type typeToConstruct);
        object CreateInstanceWithParametersAndAutoCompletion(Type typeToConstruct, params object[] parameters);
    }
}
