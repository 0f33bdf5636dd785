/*
 * Two-way converter between an optional category Guid and a "is this the DOPOG category" flag.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Dorleria.NetExam.DB;

namespace Dorleria.NetExam.Converters
{
    [ValueConversion(typeof(Object), typeof(Boolean))]
    class IsDOPOGConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-null value is cast to Guid, so any other type throws here.
            return value != null && (Guid) value == Database.TicketCategoriesDOPOG;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checking sets the DOPOG category id; unchecking clears it to null.
            return (bool) value ? (Guid?) Database.TicketCategoriesDOPOG : null;
        }
    }
}
