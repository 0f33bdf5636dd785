/*
 * Shows the section and subsection names for whatever the test list currently points at: a
 * selected topic, the user's ticket or a selected outdated ticket. A change to any of these three
 * properties is routed by name to a handler. The handler asks the catalogizer for the names and
 * overwrites Sections and Subsections, so the last one changed wins. Handlers ignore values of
 * other types and leave the previous texts in place.
 */
using System.Collections.Generic;
using System.Linq;
using Catel.Data;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Extensions;
using NetExam.DataAccess.DB.Data;
using RalveVex.SharedDTO;

namespace Dorleria.NetExam.ViewModels
{
    public class GimsCaptionTestQuestionsViewModel : CaptionTestQuestionsViewModelBase
    {
        public static readonly PropertyData SectionProperty = RegisterProperty(nameof(Sections), typeof(string));
        public static readonly PropertyData SubsectionProperty = RegisterProperty(nameof(Subsections), typeof(string));
        private readonly IGimsCatalogizer m_gimsCatalogizer;

        public GimsCaptionTestQuestionsViewModel(IGimsCatalogizer gimsCatalogizer,
            TestListControlModel testListControlModel)
            : base(testListControlModel)
        {
            m_gimsCatalogizer = gimsCatalogizer;
            // With this flag set, change notifications are raised even when a property is set to
            // its current value, so reselecting the same topic or ticket still runs the handlers.
            AlwaysInvokeNotifyChanged = true;
        }

        public string Sections
        {
            get => GetValue<string>(SectionProperty);
            set => SetValue(SectionProperty, value);
        }

        public string Subsections
        {
            get => GetValue<string>(SubsectionProperty);
            set => SetValue(SubsectionProperty, value);
        }

        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // The map is rebuilt on every change. Names not in it, including Sections and
            // Subsections themselves, fall through with no action.
            var dictionaryProperties =
                new Dictionary<string, System.Action<AdvancedPropertyChangedEventArgs>>
                {
                    {SelectedTopicProperty.Name, HandleSelectedTopicChange},
                    {UserTicketProperty.Name, HandleUserTicketChange},
                    {SelectedOutdatedTicketProperty.Name, HandleSelectedOutdatedTicketChange},
                };
            if (dictionaryProperties.TryGetValue(e.PropertyName, out var func))
            {
                func(e);
            }
        }

        private void HandleSelectedTopicChange(AdvancedPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is LeafGroup theme))
            {
                return;
            }

            // If the catalogizer finds no section or subsection for the topic, the ?. operator
            // leaves that text null.
            Sections = m_gimsCatalogizer.GetSectionByThemeId(theme.StableId)?.Name;
            Subsections = m_gimsCatalogizer.GetSubsectionByThemeId(theme.StableId)?.Name;
        }

        private void HandleUserTicketChange(AdvancedPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is GimsUserTicket userTicket))
            {
                return;
            }

            Sections = userTicket.SubsectionIdList.Select(m_gimsCatalogizer.GetSectionBySubsectionId)
                .Select(section => section.Name).Distinct()
                .StringJoin(", ");
            // Unlike Sections, subsection names are not deduplicated, so each id in the list adds
            // one entry.
            Subsections = userTicket.SubsectionIdList.Select(m_gimsCatalogizer.GetSubsectionById)
                .Select(subsection => subsection.Name)
                .StringJoin(", ");
        }

        private void HandleSelectedOutdatedTicketChange(AdvancedPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is GimsUserTicket userTicket))
            {
                return;
            }

            // Outdated tickets are resolved through their TopicId, the same way as a topic. With
            // no TopicId both texts become null.
            Sections = userTicket.TopicId.HasValue
                ? m_gimsCatalogizer.GetSectionByThemeId(userTicket.TopicId.Value)?.Name
                : null;
            Subsections = userTicket.TopicId.HasValue
                ? m_gimsCatalogizer.GetSubsectionByThemeId(userTicket.TopicId.Value)?.Name
                : null;
        }
    }
}
