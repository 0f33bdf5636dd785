/*
 * Combines several bound booleans into one with an operator string passed as the parameter. Being
 * a markup extension, it can be declared inline in XAML. Only one-way conversion is supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Dorleria.NetExam.Converters
{
    public class MultiBoolConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // parameter must be a string with one operator per value after the first,
            // "a" for "and", "o" for "or", applied left to right, e.g. "oa"
            // meaning "(x || y) && z"

            var boolParameter = parameter.ToString();
            // A missing or extra operator makes the whole result false. With no values, the length
            // cannot match, so the result is also false.
            if (boolParameter.Length != values.Length - 1)
                return false;

            var b = values.First();
            if (!(b is bool))
                return false;
            var result = (bool)b;

            // There is no precedence, so for values true, false, true with "ao", true && false
            // gives false, and false || true then gives true.
            for (var i = 0; i < values.Length - 1; i++)
            {
                var v = values[i + 1];
                // A single non-bool value, such as an unset binding, makes the whole result false.
                if (!(v is bool))
                    return false;

                var p = boolParameter[i];
                // Operators are case-insensitive; any other character leaves the running result
                // unchanged.
                if (char.ToLower(p) == 'a')
                {
                    result = result && (bool)v;
                }
                else if (char.ToLower(p) == 'o')
                {
                    result = result || (bool)v;
                }
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning itself lets XAML use the converter instance directly.
            return this;
        }
    }

}
