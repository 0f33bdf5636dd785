/*
 * Shows which catalogue sections and subsections the edited questions belong to, and recalculates
 * both texts whenever QuestionsCount changes. The question ids go to the catalogizer, which
 * returns their subsections. Each subsection's StableId is then resolved to its section and to
 * itself, and the names are joined with ", ".
 */
using System.Linq;
using Catel.Data;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Extensions;

namespace Dorleria.NetExam.ViewModels
{
    public class GimsCaptionEditorQuestionsViewModel : CaptionEditorQuestionsViewModelBase
    {
        public static readonly PropertyData SectionsProperty = RegisterProperty(nameof(Sections), typeof(string));
        public static readonly PropertyData SubsectionsProperty = RegisterProperty(nameof(Subsections), typeof(string));
        private readonly IGimsCatalogizer m_gimsCatalogizer;

        public GimsCaptionEditorQuestionsViewModel(IGimsCatalogizer gimsCatalogizer,
            TestEditorControlModel testEditorControlModel) : base(testEditorControlModel)
        {
            m_gimsCatalogizer = gimsCatalogizer;
        }

        public string Sections
        {
            get => GetValue<string>(SectionsProperty);
            set => SetValue(SectionsProperty, value);
        }

        public string Subsections
        {
            get => GetValue<string>(SubsectionsProperty);
            set => SetValue(SubsectionsProperty, value);
        }

        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Any other property change returns here, so the texts are refreshed only when the
            // count is reported as changed.
            if (e.PropertyName != QuestionsCountProperty.Name) return;
            // A null or empty collection gives empty strings rather than null.
            if (QuestionsCollection == null || QuestionsCollection.Count == 0)
            {
                Sections = "";
                Subsections = "";
            }
            else
            {
                // Distinct works on names, so two subsections of the same section, say A and B
                // both in S, give Sections "S" and Subsections "A, B".
                var subsectionIdList = m_gimsCatalogizer
                    .GetSubsectionsByQuestionIdList(QuestionsCollection.Select(question => question.Id).ToList())
                    .Select(subsection => subsection.StableId).ToList();
                Sections = subsectionIdList.Select(m_gimsCatalogizer.GetSectionBySubsectionId).Select(section => section.Name).Distinct()
                    .StringJoin(", ");
                Subsections = subsectionIdList.Select(m_gimsCatalogizer.GetSubsectionById).Select(subsection => subsection.Name).Distinct()
                    .StringJoin(", ");
            }
        }
    }
}
