/*
 * Turns a multi-binding of an item collection and its selected index into an enabled flag, with
 * the converter parameter choosing which neighbour to test.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Dorleria.NetExam.Converters
{
    [ValueConversion(typeof(object), typeof(bool))]
    public class BtnUpDownQuestionEnabled : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            int param = int.Parse(parameter.ToString());
            var tiles = value[0] as ItemCollection;
            int selectedIndex = (int)value[1];

            if (tiles == null || tiles.Count == 0 || selectedIndex == -1)
                return false;

            // Parameter 0 asks whether a previous item exists and 1 whether a next one does; with
            // 3 items and index 2, 0 gives true and 1 gives false.
            if (param == 0)
                return (selectedIndex > 0);
            if (param == 1)
                return (selectedIndex < tiles.Count - 1);

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
