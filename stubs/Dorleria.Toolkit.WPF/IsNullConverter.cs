// Stand-in for Dorleria.Toolkit.WPF.Converters: IsNullConverter (true when the bound value is null).
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dorleria.Toolkit.WPF.Converters
{
    public class IsNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
