/*
 * Converts between TimeSpan and minutes for bindings: forward gives TotalMinutes as a double, and
 * back accepts only an int.
 */
using System;
using Catel.MVVM.Converters;

namespace Dorleria.NetExam
{
    public class MinutesConverter : ValueConverterBase
    {
        public MinutesConverter() { }

        protected override object Convert(object value, Type targetType, object parameter)
        {
            if (!(value is TimeSpan))
                return null;
            return ((TimeSpan) value).TotalMinutes;
        }

        protected override object ConvertBack(object value, Type targetType, object parameter)
        {
            // Any value not boxed as int, including a double, yields null; for example, 90 becomes
            // a 90-minute TimeSpan.
            if (!(value is int))
                return null;
            return TimeSpan.FromMinutes((int) value);
        }
    }
}
