/*
 * Provides the topic list for the default test editor and loads a topic's questions when one is
 * selected. The constructor takes the ticket collections from UserTicketControlModel. It then
 * fills LeafGroupCollection with the themes under the catalogizer's "Темы" section and records
 * that section as the only subsection. Selecting a topic turns its question IDs into numbered
 * QuestionViewModels in TestListControlModel.QuestionsCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using RalveVex.SharedDTO;

namespace Dorleria.NetExam.ViewModels
{
    public class DefaultLeafGroupProviderViewModel: EditorLeafGroupProviderViewModelBase
    {
        private readonly IGimsCatalogizer _gimsCatalogizer;

        public DefaultLeafGroupProviderViewModel(IGimsCatalogizer gimsCatalogizer, UserTicketControlModel userTicketControlModel, TestListControlModel testListControlModel)
            : base()
        {
            _gimsCatalogizer = gimsCatalogizer;
            TestListControlModel = testListControlModel;
            // Points the ticket collections at the ones held by userTicketControlModel, replacing
            // the empty defaults from the base class.
            UserTicketCollection = userTicketControlModel.UserTicketCollection;
            OutdatedTicketCollection = userTicketControlModel.OutdatedTicketCollection;

            // тесты инструктора собираются из вопросов тем
            var themes = _gimsCatalogizer.GetSection("Темы");
            LeafGroupCollection.AddItems(themes.ChildLeafGroups.Select(_gimsCatalogizer.GetThemeById));
            // Replaces the subsection list with a single entry: the StableId of the themes
            // section.
            userTicketControlModel.Subsections = new List<Guid> { themes.StableId };
        }

        /// <summary>
        /// Ignores a null selection and senders of other types. Otherwise it fetches the topic's
        /// questions and numbers them from 1 by position. Example: three questions become view
        /// models numbered 1, 2 and 3. The number comes from IndexOf, so a question equal to an
        /// earlier one gets that earlier number.
        /// </summary>
        public static readonly PropertyData SelectedTopicProperty = RegisterProperty(nameof(SelectedTopic), typeof(LeafGroup), null, (sender, args) =>
        {
            var viewModel = sender as DefaultLeafGroupProviderViewModel;
            var leafGroup = args.NewValue as LeafGroup;
            if (viewModel == null || leafGroup == null)
                return;

            var questionsList = viewModel._gimsCatalogizer.GetQuestionsByIdList(leafGroup.QuestionList).ToList();
            // Suspending notifications while ReplaceRange runs means bound views update once, not
            // once per question.
            using (viewModel.TestListControlModel.QuestionsCollection.SuspendChangeNotifications())
            {
                viewModel.TestListControlModel.QuestionsCollection.ReplaceRange(questionsList.Select(question =>
                    TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<QuestionViewModel>(question, questionsList.IndexOf(question) + 1, false)));
            }
        });

        [ViewModelToModel(nameof(TestListControlModel))]
        public LeafGroup SelectedTopic
        {
            get { return GetValue<LeafGroup>(SelectedTopicProperty); }
            set { SetValue(SelectedTopicProperty, value); }
        }

        public static readonly PropertyData TestListControlModelProperty = RegisterProperty(nameof(TestListControlModel), typeof(TestListControlModel));

        [Model]
        public TestListControlModel TestListControlModel
        {
            get { return GetValue<TestListControlModel>(TestListControlModelProperty); }
            private set { SetValue(TestListControlModelProperty, value); }
        }
    }
}
