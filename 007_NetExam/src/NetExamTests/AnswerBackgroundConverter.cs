/*
 * Turns a bool answer flag into a background brush: green only while the static ShowHigthlight
 * switch is on and the value is true, transparent otherwise.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace IA_Testing.Converters
{
    [ValueConversion(typeof(int), typeof(Brush))]
    public class AnswerBackgroundConverter : System.Windows.Data.IValueConverter
    {
        public static bool ShowHigthlight;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool, or this cast throws.
            bool answer = (bool)value;
            if (ShowHigthlight == false)
                return Brushes.Transparent;
            else if (answer)
                return Brushes.Green;
            return Brushes.Transparent;
        }

        /// <summary>
        /// Only one-way binding is supported; ConvertBack returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
