// Stand-in for Catel.MVVM 4 (not served): ViewLocator.
using System;
using System.Collections.Generic;

namespace Catel.MVVM
{
    public class ViewLocator : IViewLocator
    {
        private readonly Dictionary<Type, Type> _views = new Dictionary<Type, Type>();

        public void Register(Type viewModelType, Type viewType) => _views[viewModelType] = viewType;

        /// <summary>
        /// Unlike Catel, no naming conventions: only registered types resolve.
        /// </summary>
        public Type ResolveView(Type viewModelType)
        {
            for (var type = viewModelType; type != null; type = type.BaseType)
                if (_views.TryGetValue(type, out var viewType))
                    return viewType;
            return null;
        }
    }
}
