// Stand-in for the maker's Dorleria.Toolkit.WPF (not public): Converters.ConverterBase.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dorleria.Toolkit.WPF.Converters
{
    public abstract class ConverterBase : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
