/*
 * Maps a ProductEdition binding value to a WPF Visibility, using a converter parameter that names
 * one edition and whether the result is inverted. Convert parses that parameter on every call
 * through GetConvertingParameters. It then shows the element when the value equals the named
 * edition, or does the opposite when the parameter says inverted. Only one-way binding is
 * supported, because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using SharedNetExam;

namespace NetExam.Converters
{
    internal class EditionToVisibilityConverter : IValueConverter
    {
        // Parameter string look like "Server,Inverted"
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a ProductEdition keeps this default, so it is compared as the
            // enum's default member.
            var editionInstance = default(ProductEdition);
            var inverted = false;

            if(value is ProductEdition)
                editionInstance = (ProductEdition) value;

            var convertingParameters = GetConvertingParameters(parameter as String);
            inverted = convertingParameters.Item2;

            // Example: with parameter "Server,Inverted", a Server value gives Collapsed and any
            // other edition gives Visible.
            if (editionInstance == convertingParameters.Item1)
            {
                return inverted ? Visibility.Collapsed : Visibility.Visible;
            }

            return inverted ? Visibility.Visible : Visibility.Collapsed;
        }


        /// <summary>
        /// Returns the edition and the inverted flag, and accepts the two parts in either order, so
        /// "Inverted,Server" means the same as "Server,Inverted".
        /// </summary>
        private Tuple<ProductEdition, bool> GetConvertingParameters(String strToParse)
        {
            Tuple<ProductEdition, bool> tupleParams = null;

            if (String.IsNullOrEmpty(strToParse))
            {
                throw new ArgumentException(
                    "IsEditionToVisibilityConverter: converter parameter is null or empty");
            }

            // Parts are not trimmed, so "Server, Inverted" leaves " Inverted" as the flag text,
            // which matches neither flag and throws below.
            string[] splitted = strToParse.Split(',');

            if(splitted.Count() != 2)
            {
                throw new ArgumentException(
                    "IsEditionToVisibilityConverter: Parameter of converter must looks like \"param1,param2\", " +
                    "your argument is: " + strToParse);
            }

            ProductEdition edition;

            // The first part is tried as the edition before the second. Enum.TryParse here is
            // case-sensitive and also accepts numeric text.
            if (Enum.TryParse(splitted[0], out edition))
            {
                // The flag text must be exactly "Inverted" or "NonInverted"; any other text
                // throws.
                if (splitted[1] == "Inverted")
                {
                    tupleParams = new Tuple<ProductEdition, bool>(edition, true);
                }
                else if (splitted[1] == "NonInverted")
                {
                    tupleParams = new Tuple<ProductEdition, bool>(edition, false);
                }
                else throw new Exception("IsEditionToVisibilityConverter: Can't determine is parameter inverted or not");
            }
            else if (Enum.TryParse(splitted[1], out edition))
            {
                if (splitted[0] == "Inverted")
                {
                    tupleParams = new Tuple<ProductEdition, bool>(edition, true);
                }
                else if (splitted[0] == "NonInverted")
                {
                    tupleParams = new Tuple<ProductEdition, bool>(edition, false);
                }
                else throw new Exception("IsEditionToVisibilityConverter: Can't determine is parameter inverted or not");
            }

            return tupleParams;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
