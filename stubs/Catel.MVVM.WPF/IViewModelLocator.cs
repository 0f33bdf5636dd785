// Stand-in for Catel.MVVM 4 (not served): IViewModelLocator.
using System;

namespace Catel.MVVM
{
    public interface IViewModelLocator
    {
        void Register(Type viewType, Type viewModelType);

        /// <summary>The view model registered for the view type, or null.</summary>
        Type ResolveViewModel(Type viewType);
    }
}
