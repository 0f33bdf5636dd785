/*
 * Wraps one exam question for the client UI as a Catel view model. It is built either from a
 * Question, whose contract is fetched again through the question service, or directly from a ready
 * QuestionContract. Either way it fills Id, Number, Text and ImageId, builds a QuestionDescriptor
 * model, and listens weakly to the contract's PropertyChanged so that changes on names it also
 * registers are re-raised. Answers are turned into AnswerList only when ShowQuestionCommand runs,
 * just before the preview service shows the question. Closing releases the answers, the contract,
 * the descriptor and the listener, in that order.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.Logging;
using Catel.MVVM;
using Dorleria.NetExam.Controls.Tests;
using Dorleria.NetExam.Service;

using Dorleria.NetExam.TestGenerator;
using RalveVex.SharedDTO;

using SharedNetExam;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.ViewModels
{
    using Catel;

    using RalveVex.SharedDTO.Versioning;

    using NLog;

    public class QuestionViewModel : ViewModelBase
    {
        private static readonly NLog.ILogger Logger = LogManager.GetCurrentClassLogger();

        public static readonly PropertyData IdProperty = RegisterProperty(nameof(Id), typeof(Guid));
        public static readonly PropertyData NumberProperty = RegisterProperty(nameof(Number), typeof(int));

        public static readonly PropertyData ImageIdProperty = RegisterProperty(nameof(ImageId), typeof(Guid?));
        public static readonly PropertyData TextProperty = RegisterProperty(nameof(Text), typeof(string));
        public System.Guid Id
        {
            get
            {
                return GetValue<Guid>(IdProperty);
            }
            set
            {
                SetValue(IdProperty, value);
            }
        }

        public int Number
        {
            get
            {
                return GetValue<int>(NumberProperty);
            }
            set
            {
                SetValue(NumberProperty, value);
            }
        }


        public Guid? ImageId
        {
            get
            {
                return GetValue<Guid?>(ImageIdProperty);
            }
            set
            {
                SetValue(ImageIdProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return GetValue<string>(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }


        /// <summary>
        /// Stays null until UpdateAnswers first runs, and is set back to null on closing.
        /// </summary>
        public static readonly PropertyData AnswerListProperty = RegisterProperty(nameof(AnswerList), typeof(FastObservableCollection<AnswerViewModel>));

        public FastObservableCollection<AnswerViewModel> AnswerList
        {
            get
            {
                return GetValue<FastObservableCollection<AnswerViewModel>>(AnswerListProperty);
            }
            set
            {
                SetValue(AnswerListProperty, value);
            }
        }

        public static readonly PropertyData CorrectAnswerNumberProperty = RegisterProperty(nameof(CorrectAnswerNumber), typeof(int));
        public int CorrectAnswerNumber
        {
            get
            {
                return GetValue<int>(CorrectAnswerNumberProperty);
            }
            set
            {
                SetValue(CorrectAnswerNumberProperty, value);
            }
        }

        public static readonly PropertyData CommentProperty = RegisterProperty(nameof(Comment), typeof(string));
        public string Comment
        {
            get
            {
                return GetValue<string>(CommentProperty);
            }

            set
            {
                SetValue(CommentProperty, value);
            }
        }

        /// <summary>
        /// QuestionState holds one of these values. Nothing in this class sets it, so it keeps its
        /// default of NotAnswered unless other code assigns it.
        /// </summary>
        public enum EQuestionState { NotAnswered, IsCurrent, Correct, Incorrect }

        public static readonly PropertyData EQuestionStateProperty = RegisterProperty(nameof(QuestionState), typeof(EQuestionState));
        public EQuestionState QuestionState
        {
            get
            {
                return GetValue<EQuestionState>(EQuestionStateProperty);
            }
            set
            {
                SetValue(EQuestionStateProperty, value);
            }
        }

        public static readonly PropertyData QuestionDescriptorProperty = RegisterProperty(nameof(QuestionDescriptor), typeof(QuestionDescriptor));

        /// <summary>
        /// The Model attribute lets Catel map properties marked
        /// ViewModelToModel("QuestionDescriptor"), such as QuestionNumber, onto this object.
        /// </summary>
        [Model]
        public QuestionDescriptor QuestionDescriptor
        {
            get
            {
                return GetValue<QuestionDescriptor>(QuestionDescriptorProperty);
            }
            protected set
            {
                SetValue(QuestionDescriptorProperty, value);
            }
        }

        public static readonly PropertyData QuestionContractProperty = RegisterProperty(nameof(QuestionContract), typeof(QuestionContract));

        public QuestionContract QuestionContract
        {
            get
            {
                return GetValue<QuestionContract>(QuestionContractProperty);
            }
            protected set
            {
                SetValue(QuestionContractProperty, value);
            }
        }

        /// <summary>
        /// The change callback mirrors every new QuestionNumber into QuestionNumberOrAnswerString
        /// as text, so 7 becomes "7". The sender check returns quietly if the callback fires on any
        /// other type.
        /// </summary>
        public static readonly PropertyData QuestionNumberProperty = RegisterProperty(nameof(QuestionNumber), typeof(int),
            null, (sender, args) =>
            {
                var sender1 = sender as QuestionViewModel;
                if (sender1 == null)
                {
                    return;
                }
                var questionViewModel = sender1;
                
                questionViewModel.       
                       QuestionNumberOrAnswerString                                    = args?.NewValue.ToString();
            });

        /// <summary>
        /// Catel keeps this in step with QuestionDescriptor.QuestionNumber, and each change also
        /// refreshes QuestionNumberOrAnswerString through the callback above.
        /// </summary>
        [ViewModelToModel("QuestionDescriptor")]
        public int QuestionNumber
        {
            get
            {
                return GetValue<int>(QuestionNumberProperty);
            }
            set
            {
                SetValue(QuestionNumberProperty, value);
            }
        }

        public static readonly PropertyData QuestionNumberStringProperty = RegisterProperty(nameof(QuestionNumberOrAnswerString), typeof(string));
        public string QuestionNumberOrAnswerString
        {
            get
            {
                return GetValue<string>(QuestionNumberStringProperty);
            }
            set
            {
                SetValue(QuestionNumberStringProperty, value);
            }
        }

        public static readonly PropertyData TestTypeProperty = RegisterProperty(nameof(TestType), typeof(ETestTypes));
        public ETestTypes TestType
        {
            get
            {
                return GetValue<ETestTypes>(TestTypeProperty);
            }
            set
            {
                SetValue(TestTypeProperty, value);
            }
        }

        /// <summary>
        /// The getter below reads the contract, not the stored value. The registration exists so
        /// that OnQuestionContractPropertyChanged accepts the name and re-raises it when the
        /// contract's IsAnswered changes.
        /// </summary>
        public static readonly PropertyData IsAnsweredProperty = RegisterProperty(nameof(IsAnswered), typeof(bool));
        public bool IsAnswered
        {
            get
            {
                return QuestionContract.IsAnswered;
            }
        }

        /// <summary>
        /// Like IsAnswered, this is a read-through to the contract that is registered only so
        /// contract change notifications for it get forwarded.
        /// </summary>
        public static readonly PropertyData IsAnswerCorrectProperty = RegisterProperty(nameof(IsAnswerCorrect), typeof(bool));
        public bool IsAnswerCorrect
        {
            get
            {
                return QuestionContract.IsAnswerCorrect;
            }
        }
        public static readonly PropertyData IsViewNowProperty = RegisterProperty(nameof(IsViewNow), typeof(bool));

        /// <summary>
        /// The setter writes the contract first and then the view model's own store. Reads always
        /// come from the contract.
        /// </summary>
        public bool IsViewNow
        {
            get
            {
                return QuestionContract.IsViewNow;
            }
            set
            {
                QuestionContract.IsViewNow = value;
                SetValue(IsViewNowProperty, value);
            }
        }

        /// <summary>
        /// Weak subscription, so the QuestionContract does not keep this view model alive.
        /// OnClosingAsync detaches it.
        /// </summary>
        private Catel.IWeakEventListener _weakEventListener;

        /// <summary>
        /// Leaves every property at its default and subscribes to nothing.
        /// </summary>
        protected QuestionViewModel()
        {
            Logger.Trace("QuestionViewModel");
        }

        /// <summary>
        /// Order matters here: QuestionDescriptor must be assigned before QuestionContract, because
        /// the contract lookup reads QuestionDescriptor.QuestionId. TestType is not set on this
        /// path and stays at its default.
        /// </summary>
        public QuestionViewModel(Question question, int number, bool isUserQuestion, IQuestionService questionService, IPreviewQuestionService previewQuestionService, IUserTicketDbService userTicketDbService)
        {
            Logger.Trace($"QuestionViewModel(Question question {question.StableId})");

            _previewQuestionService = previewQuestionService;
            _userTicketDbService= userTicketDbService;



            QuestionDescriptor = new QuestionDescriptor { Name = question.Text, QuestionId = question.Id };
            Id = question.StableId;
            Text = question.Text;
            ImageId = question.ImageInfoStableId;
            IsUserQuestion = isUserQuestion;
            Number = number;
            // The question is fetched again by its Id rather than converted from the passed
            // entity.
            QuestionContract = questionService.QuestionToQuestionContract(questionService.GetQuestionById(QuestionDescriptor.QuestionId, null), false);


            _weakEventListener = WeakEventListener<QuestionViewModel, QuestionContract, EventArgs>.SubscribeToWeakEvent(
        this, QuestionContract, nameof(QuestionContract.PropertyChanged), new WeakEventListener<QuestionViewModel, QuestionContract, EventArgs>.OpenInstanceHandler(OnQuestionContractPropertyChanged));
        }


        /// <summary>
        /// Takes the contract as given and reads Id, Number, text and image from it. The
        /// descriptor's name comes from questionName and its QuestionNumber from the contract's
        /// Num. This path does not set the ticket service field or IsUserQuestion.
        /// </summary>
        public QuestionViewModel(QuestionContract questionContract, string questionName, ETestTypes testType, IPreviewQuestionService previewQuestionService)
        {
            Logger.Trace($"QuestionViewModel(QuestionContract questionContract {questionContract.ID})");
            _previewQuestionService = previewQuestionService;
            QuestionContract = questionContract;
            Id = questionContract.ID;
            TestType = testType;
            Number = questionContract.Num;
            Text = QuestionContract.QuestionText;
            ImageId = QuestionContract.ImageId;

            QuestionDescriptor = new QuestionDescriptor { Name = questionName, QuestionId = Id, QuestionNumber = Number };

            _weakEventListener = WeakEventListener<QuestionViewModel, QuestionContract, EventArgs>.SubscribeToWeakEvent(
        this, QuestionContract, nameof(QuestionContract.PropertyChanged), new WeakEventListener<QuestionViewModel, QuestionContract, EventArgs>.OpenInstanceHandler(OnQuestionContractPropertyChanged));
        }

        /// <summary>
        /// Static open-instance handler, so the weak listener holds no strong reference to vm. Only
        /// PropertyChangedEventArgs whose name is also registered on this view model are forwarded.
        /// For example, a contract change to IsViewNow raises IsViewNow here, while a contract-only
        /// property name is ignored.
        /// </summary>
        private static void OnQuestionContractPropertyChanged(QuestionViewModel vm, object sender, EventArgs e)
        {
            PropertyChangedEventArgs propertyChangedEventArgs = e as PropertyChangedEventArgs;
            if (propertyChangedEventArgs != null && vm.IsPropertyRegistered(propertyChangedEventArgs.PropertyName))
            {
                vm.RaisePropertyChanged(propertyChangedEventArgs.PropertyName);
            }
        }


        private Command _showQuestionCommand;
        /// <summary>
        /// Protected so derived view models can use it. May be null, and ShowQuestion guards for
        /// that.
        /// </summary>
        protected IPreviewQuestionService _previewQuestionService;
        private readonly IUserTicketDbService _userTicketDbService;

        /// <summary>
        /// Gets the ShowQuestionCommand command.
        /// </summary>
        public Command ShowQuestionCommand
        {
            // Created on first access and reused after that.
            get { return _showQuestionCommand ?? (_showQuestionCommand = new Command(ShowQuestion)); }
        }

        /// <summary>
        /// Answers are built first, so the preview receives a filled AnswerList. If no preview
        /// service was given, only the answers are built.
        /// </summary>
        private void ShowQuestion()
        {
            UpdateAnswers();
            _previewQuestionService?.Show(this);
        }

        public static readonly PropertyData IsUserQuestionProperty = RegisterProperty(nameof(IsUserQuestion), typeof(bool));

      



        public bool IsUserQuestion
        {
            get
            {
                return GetValue<bool>(IsUserQuestionProperty);
            }
            set
            {
                SetValue(IsUserQuestionProperty, value);
            }
        }

        /// <summary>
        /// Builds AnswerList only once: later calls see a non-null list and change nothing, even if
        /// the contract's answers have changed since. Answers are sorted by Num, so contract
        /// answers numbered 3, 1, 2 appear as 1, 2, 3. Suspending notifications while adding makes
        /// the collection report one change instead of one per answer. Virtual so derived types can
        /// fill the list differently.
        /// </summary>
        public virtual void UpdateAnswers()
        {
          
            
            if (AnswerList == null)
            {
                AnswerList = new FastObservableCollection<AnswerViewModel>();

                using (AnswerList.SuspendChangeNotifications())
                {
                    AnswerList.AddItems(QuestionContract.Answers
                     .OrderBy(o => o.Num)
                     .Select(a => new AnswerViewModel(a)));
                }
            }
     
          
        }

        protected override Task OnClosingAsync()
        {
            // Each answer view model is told to close before the list is cleared, so none is
            // dropped while still open.
            AnswerList?.ForEach(model =>
            {
                model.CloseViewModelAsync(true);
            });
            AnswerList?.Clear();
            AnswerList = null;

            // The contract's own answer collection is cleared too, before the contract reference
            // is dropped.
            QuestionContract.Answers.Clear();
            QuestionContract = null;
            
            QuestionDescriptor = null;
            // Detaching after the contract is released stops further forwarded notifications
            // reaching this closing view model.
            _weakEventListener.Detach();

            return base.OnClosingAsync();
        }
    }
}
