// Stand-in for the maker's Dorleria.Toolkit.WPF (not public): Converters.MultiConverterBase.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dorleria.Toolkit.WPF.Converters
{
    public abstract class MultiConverterBase : IMultiValueConverter
    {
        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
