/*
 * Holds the state behind a list of test questions: one of three selections (a current ticket, an
 * outdated ticket or a topic) and the question view models for the chosen ticket. When any
 * selection is set to a non-null value, its change callback clears the other two.
 * OnPropertyChanged then either rebuilds the questions from the catalogizer for a ticket or clears
 * the name for a topic. QuestionsCount follows the collection through a weak event subscription.
 * The collection is also emptied when the ticket store reports a change with no new items.
 */
namespace Dorleria.NetExam.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    using Catel;
    using Catel.Collections;
    using Catel.Data;
    using Catel.IoC;

    using Dorleria.NetExam.Service;
    using Dorleria.NetExam.ViewModels;

    using global::NetExam.DataAccess.DB.Data;

    using RalveVex.SharedDTO;

    using UserTicket = RalveVex.SharedDTO.UserTicket;

    public class TestListControlModel : ModelBase
    {
        private readonly IGimsCatalogizer m_gimsCatalogizer;

        private readonly IUserTicketDbService m_userTicketDbService;

        private readonly InstructorPageControlModel m_instructorPageControlModel;

        public static readonly PropertyData NameProperty = RegisterProperty(nameof(Name), typeof(string));

        /// <summary>
        /// Assigning a non-null ticket clears the topic and the outdated ticket; assigning null
        /// leaves them as they are.
        /// </summary>
        public static readonly PropertyData UserTicketProperty = RegisterProperty(
            nameof(UserTicket),
            typeof(GimsUserTicket),
            null,
            (sender, args) =>
            {
                var model = sender as TestListControlModel;
                if (model == null)
                {
                    // HACK: В не предусмотренных кодом случаях, после того как модель уже инициализирована, необходимо пропускать выполнение этого обработчика сразу.
                    return;
                }

                var userTicket = args.NewValue as GimsUserTicket;
                if (userTicket == null) return;

                // Setting these two to null runs their own callbacks with a null new value, and
                // those return at their null check, so the three callbacks do not bounce between
                // each other.
                model.SelectedTopic = null;
                model.SelectedOutdatedTicket = null;
            });

        public static readonly PropertyData SelectedOutdatedTicketProperty = RegisterProperty(
            nameof(SelectedOutdatedTicket),
            typeof(GimsUserTicket),
            null,
            (sender, args) =>
            {
                var model = sender as TestListControlModel;
                if (model == null)
                {
                    // HACK: В не предусмотренных кодом случаях, после того как модель уже инициализирована, необходимо пропускать выполнение этого обработчика сразу.
                    return;
                }

                var ticket = args.NewValue as UserTicket;
                if (ticket == null) return;

                model.SelectedTopic = null;
                model.UserTicket = null;
            });

        public static readonly PropertyData SelectedTopicProperty = RegisterProperty(
            nameof(SelectedTopic),
            typeof(LeafGroup),
            null,
            (sender, args) =>
            {
                var model = sender as TestListControlModel;
                if (model == null)
                {
                    // HACK: В не предусмотренных кодом случаях, после того как модель уже инициализирована, необходимо пропускать выполнение этого обработчика сразу.
                    return;
                }

                var leafGroup = args.NewValue as LeafGroup;
                if (leafGroup == null) return;

                model.UserTicket = null;
                model.SelectedOutdatedTicket = null;
            });

        public static readonly PropertyData QuestionsCountProperty = RegisterProperty(nameof(QuestionsCount), typeof(int));

        /// <summary>
        /// The default factory gives each model its own empty collection, so the constructor can
        /// subscribe to it straight away.
        /// </summary>
        public static readonly PropertyData QuestionsCollectionProperty = RegisterProperty(
            nameof(QuestionsCollection),
            typeof(FastObservableCollection<QuestionViewModel>),
            () => new FastObservableCollection<QuestionViewModel>());

        public static readonly PropertyData SelectedQuestionProperty = RegisterProperty(nameof(SelectedQuestion), typeof(QuestionViewModel));

        /// <summary>
        /// The weak subscription is made to the collection instance that exists at construction,
        /// and it does not keep this model alive through that collection.
        /// </summary>
        public TestListControlModel(IGimsCatalogizer gimsCatalogizer, IUserTicketDbService userTicketDbService, InstructorPageControlModel instructorPageControlModel)
        {
            this.m_gimsCatalogizer = gimsCatalogizer;
            this.m_userTicketDbService = userTicketDbService;
            this.m_instructorPageControlModel = instructorPageControlModel;

            this.m_userTicketDbService.CollectionChanged += this.UserTicketDbCollectionChanged;
            WeakEventListener<TestListControlModel, FastObservableCollection<QuestionViewModel>, EventArgs>.
                SubscribeToWeakEvent(this, this.QuestionsCollection, nameof(this.QuestionsCollection.CollectionChanged), new WeakEventListener<TestListControlModel, FastObservableCollection<QuestionViewModel>, EventArgs>.OpenInstanceHandler(this.CollectionChangedEvent));
        }

        public string Name { get => this.GetValue<string>(NameProperty); set => this.SetValue(NameProperty, value); }
        
        public GimsUserTicket UserTicket { get => this.GetValue<GimsUserTicket>(UserTicketProperty); set => this.SetValue(UserTicketProperty, value); }

        public GimsUserTicket SelectedOutdatedTicket { get => this.GetValue<GimsUserTicket>(SelectedOutdatedTicketProperty) ; set => this.SetValue(SelectedOutdatedTicketProperty, value);  }

        public LeafGroup SelectedTopic { get => this.GetValue<LeafGroup>(SelectedTopicProperty); set => this.SetValue(SelectedTopicProperty, value); }

        public int QuestionsCount { get => this.GetValue<int>(QuestionsCountProperty); set => this.SetValue(QuestionsCountProperty, value); }

        public FastObservableCollection<QuestionViewModel> QuestionsCollection
        {
            get => this.GetValue<FastObservableCollection<QuestionViewModel>>(QuestionsCollectionProperty);
            set => this.SetValue(QuestionsCollectionProperty, value);
        }

        public QuestionViewModel SelectedQuestion { get => this.GetValue<QuestionViewModel>(SelectedQuestionProperty); set => this.SetValue(SelectedQuestionProperty, value); }

        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == UserTicketProperty.Name)
            {
                this.HandleTicketPropertyChange(this.UserTicket);
            }
            else if (e.PropertyName == SelectedOutdatedTicketProperty.Name)
            {
                this.HandleTicketPropertyChange(this.SelectedOutdatedTicket);
            }
            else if (e.PropertyName == SelectedTopicProperty.Name && !this.m_instructorPageControlModel.IsCreateTestMode)
            {                
                this.Name = null;
            }
        }

        /// <summary>
        /// A null ticket (for example one cleared by another selection) only nulls the name and
        /// leaves the questions shown; a ticket with no id list empties them.
        /// </summary>
        private void HandleTicketPropertyChange(UserTicket ticket)
        {
            this.Name = ticket?.Name;
            if (ticket?.QuestionIdList != null)
            {
                // The questions are materialised once, because UpdateQuestionsCollection both
                // enumerates the list and calls IndexOf on it.
                var questions = this.m_gimsCatalogizer.GetQuestionsByIdList(ticket.QuestionIdList).ToList();

                this.UpdateQuestionsCollection(questions);
            }
            else if (ticket != null)
            {
                this.QuestionsCollection.Clear();
            }
        }

        private void UpdateQuestionsCollection(IList<Question> questions)
        {
            // While notifications are suspended, listeners see one change when the scope ends
            // rather than one per item.
            using (this.QuestionsCollection.SuspendChangeNotifications())
            {
                // Each view model gets its question, its 1-based position and the outdated flag.
                // For questions A, B, C the positions are 1, 2, 3. Because IndexOf finds the first
                // equal item, a question listed twice gets the first position both times.
                this.QuestionsCollection.ReplaceRange(questions.Select(question => 
                    TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<QuestionViewModel>(question, questions.IndexOf(question) + 1, this.IsQuestionOutdated(question.StableId))));
            }
        }

        /// <summary>
        /// Only replaces the id list on the current ticket (which must not be null); nothing is
        /// reloaded until UpdateUserTicket is called.
        /// </summary>
        public void SetUserTicketQuestions(List<Guid> questionsList)
        {
            this.UserTicket.QuestionIdList = questionsList;
        }

        public void UpdateUserTicket()
        {
            // Raising the change for the same ticket makes OnPropertyChanged rebuild the question
            // collection from the ticket's current id list.
            this.RaisePropertyChanged(UserTicketProperty.Name);
        }

        /// <summary>
        /// Requires a current ticket with an id list. List.Remove drops only the first matching id
        /// and does nothing if the id is absent. The ticket is saved before the change is raised,
        /// so the reload reads the saved list.
        /// </summary>
        public void RemoveQuestion(Guid questionId)
        {
            this.UserTicket.QuestionIdList.Remove(questionId);
            this.m_userTicketDbService.Save(this.UserTicket);
            this.RaisePropertyChanged(UserTicketProperty.Name);
        }

        private bool IsQuestionOutdated(Guid questionId)
        {
            // A question counts as outdated whenever the catalogizer returns any non-null
            // subsection result for its id.
            return this.m_gimsCatalogizer.GetSubsectionsByQuestionId(questionId) != null;
        }

        private void UserTicketDbCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals and resets carry no new items, so they empty the shown questions; additions
            // leave them in place.
            if (e.NewItems == null)
            {
                this.QuestionsCollection.Clear();
            }
        }

        private void CollectionChangedEvent(TestListControlModel model, object sender, EventArgs e)
        {
            // The count falls back to 0 if the collection is null.
            model.QuestionsCount = model.QuestionsCollection?.Count ?? 0;
        }
    }
}
