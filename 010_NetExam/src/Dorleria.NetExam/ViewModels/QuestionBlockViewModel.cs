/*
 * Wraps one TestingBlock as a view model that holds a QuestionViewModel for each question entry in
 * the block. The public constructor loads all referenced questions in one service call and turns
 * each entry into a QuestionContract numbered by the block's question number. It then builds the
 * child view models from those contracts. GetQuestionContracts hands the contracts back in Number
 * order, and closing the view model closes and drops every child.
 */
using Catel.Collections;
using Catel;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.TestGenerator;
using NLog;
using DB.Data;
using SharedNetExam;
using SharedNetExam.WCF;
using DB.Data;

namespace Dorleria.NetExam.ViewModels
{
    public class QuestionBlockViewModel : ViewModelBase
    {
        #region Fields

        private readonly NLog.ILogger Logger = LogManager.GetCurrentClassLogger();

        #endregion
        #region Constructors

        protected QuestionBlockViewModel()
            : base()
        { }

        protected QuestionBlockViewModel(TestingBlock testingBlock)
            : base()
        {
            TestingBlock = testingBlock;
        }

        public QuestionBlockViewModel(TestingBlock testingBlock, ETestTypes testType, bool shuffleAnswersOnClientSide, IQuestionService questionService)
            : base()
        {
            TestingBlock = testingBlock;

            // Distinct ids mean a repeated question is fetched only once; ToDictionary throws if
            // the service returns two questions with the same Id.
            var questionsByIds = questionService.GetQuestionsByIds(TestingBlock.QuestionList.Select(q => q.QuestionId).Distinct().ToList(), null)
                .ToDictionary(k => k.Id, v=>v);

            // Notifications are suspended so that the whole batch is added without a change event
            // for each item.
            using (QuestionList.SuspendChangeNotifications())
            {
                QuestionList.AddItems(TestingBlock.QuestionList.Select(q =>
                        {
                            // Throws KeyNotFoundException when the service returned no question
                            // for this id; each entry gets its own contract, so repeated ids still
                            // yield separate view models.
                            var questionContract = questionService.QuestionToQuestionContract(questionsByIds[q.QuestionId], shuffleAnswersOnClientSide);
                            // Both numbers come from the block's entry, not from the question
                            // record.
                            questionContract.Num = q.QuestionNumber;
                            questionContract.QuestionNum = q.QuestionNumber;

                            var result = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<QuestionViewModel>(questionContract, q.Name, testType);
                            Argument.IsNotNull(() => result);
                            return result;
                        }));

            }

            // SectionName is set only here, from the block type at construction time.
            SectionName = GetSectionName(TestingBlock.BlockType);
        }

        #endregion

        #region Properties

        /// <summary>Register the TestingBlock property so it is known in the class.</summary>
        public static readonly PropertyData TestingBlockProperty = RegisterProperty("TestingBlock", typeof(TestingBlock));
        /// <summary>
        /// Marking TestingBlock as the model lets the Name property be mapped to and from it.
        /// </summary>
        [Model]
        public TestingBlock TestingBlock
        {
            get { return GetValue<TestingBlock>(TestingBlockProperty); }
            private set
            {
                SetValue(TestingBlockProperty, value);
            }
        }

        /// <summary>Register the QuestionList property so it is known in the class.</summary>
        public static readonly PropertyData QuestionListProperty = RegisterProperty("QuestionList", typeof(FastObservableCollection<QuestionViewModel>), () => new FastObservableCollection<QuestionViewModel>());
        public FastObservableCollection<QuestionViewModel> QuestionList
        {
            get { return GetValue<FastObservableCollection<QuestionViewModel>>(QuestionListProperty); }
            set { SetValue(QuestionListProperty, value); }
        }

        /// <summary>Register the Name property so it is known in the class.</summary>
        public static readonly PropertyData NameProperty = RegisterProperty("Name", typeof(string));
        [ViewModelToModel("TestingBlock")]
        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public static readonly PropertyData SectionNameProperty = RegisterProperty("SectionName", typeof(string));
        public string SectionName
        {
            get { return GetValue<string>(SectionNameProperty); }
            set { SetValue(SectionNameProperty, value); }
        }

        /// <summary>
        /// ShipRegion and ShipType get fixed labels, while null or any other type yields an empty
        /// string.
        /// </summary>
        protected string GetSectionName(EBlockType? sectionType)
        {
            if (sectionType==EBlockType.ShipRegion )
            {
                return "Район плавания";
            }
            else if (sectionType==EBlockType.ShipType)
            {
                return "Тип судна";
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion

        #region Methods

        public IEnumerable<QuestionContract> GetQuestionContracts()
        {
            // Deferred: the ordering, the trace logging and the reads run only when the caller
            // enumerates, and run again on each enumeration.
            return QuestionList.OrderBy(o=>o.Number).Select(q=>
                {
                    Logger.Trace(string.Format("GetQuestionContracts({0})", q.Id));
                    return q.QuestionContract;
                });
        }

        protected override Task OnClosingAsync()
        {
            foreach (var q in QuestionList)
            {
                // Each child close is started, but it is not awaited before the list is cleared.
                q.CloseViewModelAsync(true);
            }
            QuestionList.Clear();
            // After closing the list is null, so it cannot be used again.
            QuestionList = null;
            return base.OnClosingAsync();
        }

        #endregion
    }
}
