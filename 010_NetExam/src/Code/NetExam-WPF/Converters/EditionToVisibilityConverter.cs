/*
 * Maps a ProductEdition binding value to a WPF Visibility by comparing it with an edition named in
 * the converter parameter string. Convert parses the parameter through GetConvertingParameters
 * into an edition and an invert flag, then shows or collapses the element to match; converting
 * back is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows;

namespace NetExam
{
    /// <summary>
    /// Converter converts ProductEdition to Visibility parameter.
    /// Converter-parameter example: "Dopog,Inverted" - collapsed when Dopog, visible if not
    /// Second variant: "Dopog,NonInverted" - visible when Dopog, collapsed in another case.
    /// Parameter can be "Inverted, Dopog" too.
    /// </summary>
    class EditionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // A value that is not a ProductEdition, such as null, falls back to Dopog and is
            // compared as if it were that edition.
            var edition = ProductEdition.Dopog;
            bool bInvert = false;

            //определяем значение value
            if (value is ProductEdition)
            {
                edition = (ProductEdition)value;
            }

            //определяем значение параметра конвертации
            var param = GetConvertingParameters(parameter as string);
            bInvert = param.Item2;

            // Example: value Dopog with parameter "Dopog,Inverted" matches and has invert set, so
            // it gives Collapsed; any other edition with the same parameter gives Visible.
            if (edition == param.Item1)
            {
                return bInvert ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                return bInvert ? Visibility.Visible : Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Parses param-strings to typed value and bool
        /// </summary>
        /// <param name="strToParse"></param>
        /// <returns></returns>
        private Tuple<ProductEdition, bool> GetConvertingParameters(string strToParse)
        {
            Tuple<ProductEdition, bool> result = null;
            // A missing or non-string parameter arrives here as null and is rejected.
            if (string.IsNullOrEmpty(strToParse))
            {
                throw new ArgumentException("IsEditionToVisibilityConverter: converter parameter is null or empty");
            }

            //разделим строку
            var splitres = strToParse.Split(new char[] { ',' });

            //проверка
            if (splitres.Count() != 2)
            {
                // Exactly two comma-separated parts are required, so "Dopog" or "a,b,c" ends up
                // here.
                throw new ArgumentException("IsEditionToVisibilityConverter: Parameter of converter must looks like \"param1,param2\", your argument is: " + strToParse);
            }



            //определяем где значение enum
            ProductEdition temp_pe;
            // The edition is looked for first in the first part and then in the second, so either
            // order works; the other part must equal Inverted or NonInverted exactly, case and
            // spaces included.
            if (Enum.TryParse(splitres[0], out temp_pe))
            {
                if (splitres[1] == "Inverted")
                {
                    result = new Tuple<ProductEdition, bool>(temp_pe, true);

                }
                else if (splitres[1] == "NonInverted")
                {
                    result = new Tuple<ProductEdition, bool>(temp_pe, false);

                }
                else
                {
                    throw new Exception("IsEditionToVisibilityConverter: Can't determine is parameter inverted or not");
                }
            }
            else if (Enum.TryParse(splitres[1], out temp_pe))
            {
                if (splitres[0] == "Inverted")
                {
                    result = new Tuple<ProductEdition, bool>(temp_pe, true);

                }
                else if (splitres[0] == "NonInverted")
                {
                    result = new Tuple<ProductEdition, bool>(temp_pe, false);

                }
                else
                {
                    throw new Exception("IsEditionToVisibilityConverter: Can't determine is parameter inverted or not");
                }
            }
            return result;
        }

        /// <summary>
        /// Only one-way bindings are supported, and any attempt to convert back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
