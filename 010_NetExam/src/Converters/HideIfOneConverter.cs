/*
 * Hides an element when its bound list holds exactly one item.
 */
using System;
using System.Collections;
using System.Windows;
using Catel.MVVM.Converters;

namespace Dorleria.NetExam.Converters
{
    public class HideIfOneConverter : ValueConverterBase
    {

        protected override object Convert(object value, Type targetType, object parameter)
        {
            // Null, non-list values and lists of any other count, including empty, stay Visible.
            if (value is IList valueAsList && valueAsList.Count == 1)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
    }
}
