// Stand-in for Catel.MVVM 4 (not served): Catel.MVVM.Converters.IValueConverter.

namespace Catel.MVVM.Converters
{
    public interface IValueConverter : System.Windows.Data.IValueConverter
    {
    }
}
