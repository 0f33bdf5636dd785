/*
 * Editor view model for a user ticket. It offers the topics under the catalogizer's "Темы" section
 * and keeps the selected topic in step with the loaded ticket. It rejects a blank test name or one
 * that clashes with another stored ticket in IUserTicketDbService. UpdateMappings writes the
 * trimmed name, the chosen topic and the section ID back into the ticket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catel.Collections;
using Catel.Data;
using Catel.MVVM;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.TestGenerator;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using RalveVex.SharedDTO;

namespace Dorleria.NetExam.ViewModels
{
    /// <summary>
    ///     DefaultUserTicketProviderViewModel view model.
    /// </summary>
    public class DefaultUserTicketProviderViewModel : EditorUserTicketProviderViewModelBase
    {
        private readonly IGimsCatalogizer m_gimsCatalogizer;
        private readonly IUserTicketDbService m_userTicketDbService;
        private readonly ILocalizationService m_localizationService;
        /// <summary>
        /// Catalog section fetched once in the constructor; its child groups become Topics and its
        /// StableId becomes the ticket's only subsection.
        /// </summary>
        private readonly Group m_themes;

        #region Constructors

        public DefaultUserTicketProviderViewModel(IGimsCatalogizer gimsCatalogizer, IUserTicketDbService userTicketDbService,
            TestEditorControlModel testEditorControlModel, ILocalizationService localizationService)
            : base(testEditorControlModel)
        {
            m_gimsCatalogizer = gimsCatalogizer;
            m_userTicketDbService = userTicketDbService;
            m_localizationService = localizationService;
            m_themes = m_gimsCatalogizer.GetSection("Темы");
            // Topics is built once here, in the order of the section's child leaf groups, each
            // resolved to a full theme through GetThemeById.
            Topics = new FastObservableCollection<LeafGroup>(m_themes.ChildLeafGroups.Select(m_gimsCatalogizer.GetThemeById));
        }

        #endregion

        #region Properties
        public override string Title
        {
            get { return "DefaultUserTicketProviderViewModel view model."; }
        }

        public static readonly PropertyData NameProperty = RegisterProperty(nameof(Name), typeof(string));
        /// <summary>
        /// Catel keeps this property synchronised with the Name property of the
        /// TestEditorControlModel.
        /// </summary>
        [ViewModelToModel(nameof(TestEditorControlModel))]
        public string Name
        {
            get => GetValue<string>(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public static readonly PropertyData TopicsProperty = RegisterProperty(nameof(Topics), typeof(FastObservableCollection<LeafGroup>));
        public FastObservableCollection<LeafGroup> Topics
        {
            get => GetValue<FastObservableCollection<LeafGroup>>(TopicsProperty);
            set => SetValue(TopicsProperty, value);
        }
        #endregion

        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Runs after the base handling; when UserTicket is set to a non-null ticket, the topic
            // whose StableId equals its TopicId is selected, or none if no topic matches.
            if (e.PropertyName == UserTicketProperty.Name && e.NewValue is UserTicket userTicket)
            {
                SelectedTopic = Topics.FirstOrDefault(t => t.StableId == userTicket.TopicId);
            }
        }

        protected override void ValidateFields(List<IFieldValidationResult> validationResults)
        {
            // Without a localization service no error texts can be produced, so validation is
            // skipped and nothing is reported.
            if (m_localizationService is null)
            {
                return;
            }

            var testName = Name.SafeTrim();

            if (string.IsNullOrEmpty(testName))
            {
                validationResults.Add(FieldValidationResult.CreateError(NameProperty, m_localizationService.GetValueOrDefault("DefaultUserTicketProviderViewModel.EnterTestName", "Введите название теста.")));
            }

            // The lookup runs even for a blank name; a ticket found with another Id, or any match
            // while UserTicket is null, counts as a duplicate, while finding the ticket being
            // edited is allowed.
            var existingTicket = m_userTicketDbService.GetTicketByName(testName);

            if (existingTicket != null && existingTicket.Id != UserTicket?.Id)
            {
                validationResults.Add(FieldValidationResult.CreateError(NameProperty, m_localizationService.GetValueOrDefault("DefaultUserTicketProviderViewModel.TestNameAlreadyExists", "Тест с таким именем уже существует.")));
            }
        }

        public override IEnumerable<Question> GetQuestionsList(List<Guid> leafGroupQuestionList)
        {
            return m_gimsCatalogizer.GetQuestionsByIdList(leafGroupQuestionList);
        }

        public override void UpdateMappings()
        {
            // Base mappings run first; then the name is trimmed, TopicId becomes null when no
            // topic is selected, and the subsection list is replaced by a new one holding just the
            // themes section.
            base.UpdateMappings();
            UserTicket.Name = Name.SafeTrim();
            UserTicket.TopicId = SelectedTopic?.StableId;
            UserTicket.SubsectionIdList = new List<Guid> { m_themes.StableId };
        }
    }
}
