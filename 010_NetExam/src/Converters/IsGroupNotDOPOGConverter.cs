/*
 * Takes a group id and reports whether that group's ticket category is missing or is anything but
 * DOPOG. Only one-way conversion is supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Dorleria.NetExam.DB;

namespace Dorleria.NetExam.Converters
{
    [ValueConversion(typeof(Object), typeof(Boolean))]
    class IsGroupNotDOPOGConverter : IValueConverter
    {
        public static bool static_convert(Guid value)
        {
            // Single throws if no group, or more than one group, has this id.
            var ticketID = Database.Entity.Groups.Single(gr => gr.Id == value).TicketCategoriesId;
            // A group with no category counts as "not DOPOG".
            return ticketID == null || ticketID != Database.TicketCategoriesDOPOG;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return static_convert((Guid)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
