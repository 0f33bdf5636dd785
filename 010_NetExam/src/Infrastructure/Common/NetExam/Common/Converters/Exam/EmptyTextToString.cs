/*
 * Supplies fallback text: a non-empty bound string passes through, and null or empty yields the
 * converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Dorleria.NetExam.Converters
{
    class EmptyTextToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast means a non-string bound value throws rather than falling back.
            var val = (string)value;
            return !string.IsNullOrEmpty(val) ? value : parameter;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
