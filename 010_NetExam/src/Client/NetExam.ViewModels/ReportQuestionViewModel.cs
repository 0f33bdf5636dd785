/*
 * Shows a question that has already been answered. The constructor copies display fields from the
 * contract, takes correctness from the descriptor and flags the learner's chosen answer in the
 * contract. UpdateAnswers then builds ReportAnswerViewModel items from those same contract
 * answers, so the IsUserSelected flag is already set when they are made.
 */
using System.Linq;

using Catel.Collections;
using Catel.Data;

using Dorleria.NetExam.Controls.Tests;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.TestGenerator;

using SharedNetExam;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.ViewModels
{
    public class ReportQuestionViewModel : QuestionViewModel
    {
        public static readonly PropertyData IsAnsweredProperty = RegisterProperty(nameof(IsAnswered), typeof(bool));

        public bool IsAnswered
        {
            get
            {
                return GetValue<bool>(IsAnsweredProperty);
            }
            set
            {
                SetValue(IsAnsweredProperty, value);

            }
        }


        public static readonly PropertyData IsAnswerCorrectProperty = RegisterProperty(nameof(IsAnswerCorrect), typeof(bool));
        public bool IsAnswerCorrect
        {
            get
            {
                return GetValue<bool>(IsAnswerCorrectProperty);
            }
            set
            {
                SetValue(IsAnswerCorrectProperty, value);
            }
        }


        /// <summary>
        /// The default factory gives each instance its own empty collection rather than null. `new`
        /// hides the base AnswerList with this report-specific type.
        /// </summary>
        public static readonly PropertyData AnswerListProperty = RegisterProperty(nameof(AnswerList), typeof(FastObservableCollection<ReportAnswerViewModel>), () => new FastObservableCollection<ReportAnswerViewModel>());

        public new FastObservableCollection<ReportAnswerViewModel> AnswerList
        {
            get
            {
                return GetValue<FastObservableCollection<ReportAnswerViewModel>>(AnswerListProperty);
            }
            set
            {
                SetValue(AnswerListProperty, value);
            }
        }

        protected ReportQuestionViewModel()
        {
        }

        public ReportQuestionViewModel(QuestionContract questionContract, QuestionDescriptor questionDescriptor, ETestTypes testType, IPreviewQuestionService previewQuestionService)
        {
            _previewQuestionService = previewQuestionService;
            
            Id = questionContract.ID;
            TestType = testType;
            Number = questionContract.Num;
            Text = questionContract.QuestionText;
            ImageId = questionContract.ImageId;

            // In a report every question is marked answered, whatever the descriptor holds.
            IsAnswered = true;
            IsAnswerCorrect = questionDescriptor.IsAnswerCorrect;
            QuestionContract = questionContract;
            QuestionDescriptor = questionDescriptor;
            // Stays null when the descriptor has no AnswerNumber.
            QuestionNumberOrAnswerString   = questionDescriptor.AnswerNumber?.ToString();

            // AnswerNumber counts from 1 while answer Num counts from 0, so AnswerNumber 3 matches
            // the answer with Num 2. If nothing matches, or AnswerNumber is null, no answer is
            // flagged.
            var userSelectedAnswerContract = QuestionContract.Answers.FirstOrDefault(f => f.Num+1 == questionDescriptor.AnswerNumber);
            if(userSelectedAnswerContract!=null)
            {
                userSelectedAnswerContract.IsUserSelected = true;
            }
        }

        public override void UpdateAnswers()
        {
            base.UpdateAnswers();
            // The list is built only when AnswerList is null, so repeated calls keep the existing
            // items. Answers are added in ascending Num order.
            if (AnswerList == null)
            {
                AnswerList = new FastObservableCollection<ReportAnswerViewModel>();

                using (AnswerList.SuspendChangeNotifications())
                {
                    AnswerList.AddItems(QuestionContract.Answers
                     .OrderBy(o => o.Num)
                     .Select(a => new ReportAnswerViewModel(a)));
                }
            }
        }
    }
}
