// Stand-in for Catel.MVVM 4 (not served): IViewLocator.
using System;

namespace Catel.MVVM
{
    public interface IViewLocator
    {
        void Register(Type viewModelType, Type viewType);

        /// <summary>The view registered for the view model type, or null.</summary>
        Type ResolveView(Type viewModelType);
    }
}
