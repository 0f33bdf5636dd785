/*
 * Returns true only for a non-empty sequence of reference-type items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catel.MVVM.Converters;

namespace Dorleria.NetExam.Converters
{
    public class IsNotEmptyCollectionConverter : ValueConverterBase
    {

        protected override object Convert(object value, Type targetType, object parameter)
        {
            // The IEnumerable<object> pattern matches only through covariance, so a list of value
            // types such as ints falls through to false.
            if (value is IEnumerable<object> valueAsList)
            {
                return valueAsList.Any();
            }
            return false;
        }
    }
}
