namespace NetExam.TemplateSelectors
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    using Dorleria.NetExam.Infrastructure.Entities;
    using Dorleria.Toolkit.Extensions;

    public sealed class TicketTemplateSelector : MarkupExtension
    {
        public TicketTemplateSelector()
        {
        }

        public DataTemplate CategoryDataTemplate { get; set; }
        public DataTemplate NonCategoryDataTemplate { get; set; }

        public override object ProvideValue( System.IServiceProvider serviceProvider )
        {
            return new TemplateSelectorInternal( this );
        }

        public static implicit operator DataTemplateSelector(TicketTemplateSelector selector)
        {
            return selector
                .Return( x => new TemplateSelectorInternal( x ), null );
        }

        private class TemplateSelectorInternal : DataTemplateSelector
        {
            /// <summary>
            /// The templates are read through this reference on each call, so a property set after
            /// the selector was created still takes effect.
            /// </summary>
            private readonly TicketTemplateSelector _host;

            public TemplateSelectorInternal( TicketTemplateSelector host )
            {
                this._host = host;
            }

            public override DataTemplate SelectTemplate( object item, DependencyObject container )
            {
                // Only groupings with string keys and Ticket elements are matched; a grouping of
                // any other key or element type falls through to the base selector.
                if ( (item is IGrouping<string, Ticket>) )
                {
                    IGrouping<string, Ticket> group =
                        item as IGrouping<string, Ticket>;

                    // The match ignores case under the current culture, so "<NONE>" also matches;
                    // a null key does not, and that group gets CategoryDataTemplate.
                    if ( "<none>".Equals( group.Key, System.StringComparison.CurrentCultureIgnoreCase ) == true )
                    {
                        return _host.NonCategoryDataTemplate;
                    }
                    else
                    {
                        return _host.CategoryDataTemplate;
                    }
                }

                return base.SelectTemplate( item, container );
            }
        }
    }
}
