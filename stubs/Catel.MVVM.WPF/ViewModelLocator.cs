// Stand-in for Catel.MVVM 4 (not served): ViewModelLocator.
using System;
using System.Collections.Generic;

namespace Catel.MVVM
{
    public class ViewModelLocator : IViewModelLocator
    {
        private readonly Dictionary<Type, Type> _viewModels = new Dictionary<Type, Type>();

        public void Register(Type viewType, Type viewModelType) => _viewModels[viewType] = viewModelType;

        /// <summary>
        /// Unlike Catel, only registered views resolve; no conventions.
        /// </summary>
        public Type ResolveViewModel(Type viewType) => _viewModels.TryGetValue(viewType, out var viewModelType) ? viewModelType : null;
    }
}
