// Stand-in for Catel.MVVM 4 (not served), without WPF: ViewModelToModelMode.

namespace Catel.MVVM
{
    public enum ViewModelToModelMode { TwoWay, OneWay, OneWayToSource, Explicit }
}
