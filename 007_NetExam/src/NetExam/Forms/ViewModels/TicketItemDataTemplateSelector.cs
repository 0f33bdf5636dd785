/*
 * Chooses WPF item templates and container styles for a ticket tree by each item's runtime type.
 * TicketItem gets the ticket template and style, TicketGroupingTestTypeItem gets the test-type
 * template, and any other item gets the category template. Both selectors return null when the
 * container is not a FrameworkElement, so WPF falls back to its default. An unassigned template or
 * style property also yields null.
 */
using System.Windows;
using System.Windows.Controls;


namespace NetExam.Forms.ViewModels
{
    public class TicketItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TicketTemplate { get; set; }
        public HierarchicalDataTemplate CategoryTemplate { get; set; }
        public HierarchicalDataTemplate TestTypeTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            if (element != null)
            {
                if (item is TestAssignmentViewModel.TicketItem)
                {
                    return TicketTemplate;
                }
                else if (item is TestAssignmentViewModel.TicketGroupingTestTypeItem)
                {
                    return TestTypeTemplate;
                }
                else
                {
                    // Every other item, including a null item, lands here because neither type
                    // test matches.
                    return CategoryTemplate;
                }
            }

            return null;
        }
    }

    public class TicketItemContainerStyleSelector : StyleSelector
    {
        public Style TicketStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            if (element != null)
            {
                if (item is TestAssignmentViewModel.TicketItem)
                {
                    return TicketStyle;
                }
            }

            // Non-ticket items and non-FrameworkElement containers keep the default container
            // style.
            return null;
        }
    }
}
