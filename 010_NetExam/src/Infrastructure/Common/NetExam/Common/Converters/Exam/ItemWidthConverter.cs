/*
 * Sizes ticket items: a ticket with BlockLength 1 gets width 80; otherwise a parameter yields NaN
 * (auto width in WPF), and no parameter yields 21.
 */
using Catel.MVVM.Converters;
using SharedNetExam.WCF;
using System;

namespace Dorleria.NetExam.Converters
{
    class ItemWidthConverter : ValueConverterBase
    {
        protected override object Convert(object value, Type targetType, object parameter)
        {
            if (value is TicketContract ticket && ticket.BlockLength == 1)
            {
                return 80d;
            }
            return parameter != null ? double.NaN : 21d;
        }
    }
}
