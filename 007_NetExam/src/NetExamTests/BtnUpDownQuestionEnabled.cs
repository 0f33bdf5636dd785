/*
 * A multi-binding converter that decides whether the move-up or move-down question button is
 * enabled. It works from the list's item collection and the selected index.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;

namespace IA_Testing.Converters
{
    [ValueConversion(typeof(object), typeof(bool))]
    public class BtnUpDownQuestionEnabled : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter picks the button. With 0, the button is enabled when the item is not
            // first; with 1, when it is not last. Index 2 of 3 items gives true for 0 and false
            // for 1.
            int btnId = int.Parse(parameter.ToString());

            ItemCollection items = value[0] as ItemCollection;
            int itemIndex = (int)value[1];
            // An empty list or no selection (index -1) disables both buttons.
            if (items == null || items.Count == 0 || itemIndex == -1)
                return false;

            switch (btnId)
            {
                case 0: // btnUpQuestion
                    return (itemIndex > 0);
                case 1: //btnDownQuestion
                    return (itemIndex < items.Count - 1);
                default:
                    return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
