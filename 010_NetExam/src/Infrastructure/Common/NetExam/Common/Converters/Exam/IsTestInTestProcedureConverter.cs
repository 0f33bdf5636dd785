/*
 * Reports whether a bound test procedure is one of the two traffic theory procedures,
 * TRAFFIC_THEORY or TRAFFIC_THEORY_TEST.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SharedNetExam;

namespace Dorleria.NetExam.Converters
{
    public class IsTestInTestProcedureConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed twice, and a null value throws instead of returning false.
            return (e_test_procedures)value == e_test_procedures.TRAFFIC_THEORY ||
                (e_test_procedures)value == e_test_procedures.TRAFFIC_THEORY_TEST;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
