/*
 * Shows an element only for the QUAL_PRACTICE test procedure and collapses it for all others,
 * mirroring IsNotDOPOGTestProcedureConverter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SharedNetExam;

namespace Dorleria.NetExam.Converters
{
    class NotDOPOGToCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Collapsed is used rather than Hidden, so the element also gives up its layout space.
            return (e_test_procedures)value == e_test_procedures.QUAL_PRACTICE ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
