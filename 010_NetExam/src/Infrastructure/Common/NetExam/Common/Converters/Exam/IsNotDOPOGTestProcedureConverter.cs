/*
 * Yields true for every test procedure except QUAL_PRACTICE, the inverse of
 * NotDOPOGToCollapsedConverter's visibility test.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SharedNetExam;

namespace Dorleria.NetExam.Converters
{
    [ValueConversion(typeof(object), typeof(bool))]
    class IsNotDOPOGTestProcedureConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast requires the bound value to be an e_test_procedures; other types
            // throw.
            return (e_test_procedures)value != e_test_procedures.QUAL_PRACTICE;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
