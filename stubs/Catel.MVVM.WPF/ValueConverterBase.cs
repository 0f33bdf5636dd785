// Stand-in for Catel.MVVM 4 (not served): Catel.MVVM.Converters.ValueConverterBase.
using System;
using System.Globalization;

namespace Catel.MVVM.Converters
{
    /// <summary>Hands the binding's conversion on to the culture-less Convert/ConvertBack of the converter.</summary>
    public abstract class ValueConverterBase : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Convert(value, targetType, parameter);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => ConvertBack(value, targetType, parameter);

        protected abstract object Convert(object value, Type targetType, object parameter);

        protected virtual object ConvertBack(object value, Type targetType, object parameter) => throw new NotSupportedException();
    }
}
