/*
 * A style selector that defers to StyleSelector's default choice for every item.
 */
using System.Windows.Controls;
using System.Windows;

namespace NetExam
{
    class TicketCategoryGroupSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            return base.SelectStyle(item, container);
        }
    }
}
