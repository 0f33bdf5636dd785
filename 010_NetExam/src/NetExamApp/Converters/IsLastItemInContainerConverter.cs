/*
 * Reports whether a bound item container is the last container in its owning ItemsControl, and
 * works only in the one-way direction because ConvertBack throws.
 */
using System;
using System.Windows.Controls;

namespace Dorleria.NetExam.Converters
{
    public class IsLastItemInContainerConverter : Catel.MVVM.Converters.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = (System.Windows.DependencyObject)value;

            var control = ItemsControl.ItemsControlFromItemContainer(item);
            var lastIdx = control.Items.Count - 1;

            // For example, with 4 items lastIdx is 3, so only the container at index 3 gives true;
            // a value that is not a DependencyObject fails on the cast.
            return control.ItemContainerGenerator.IndexFromContainer(item) == lastIdx;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
