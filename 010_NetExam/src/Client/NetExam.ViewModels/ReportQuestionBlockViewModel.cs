/*
 * Builds the report view of one testing block. Each distinct question is fetched once through the
 * question service, and every block entry becomes a ReportQuestionViewModel carrying its number
 * and the test type. A FakeQuestionViewModel is then put at the head of the list, and the section
 * name is taken from the block type.
 */
using System.Linq;

using Catel.Collections;
using Catel.Data;
using Catel.IoC;

using NetExam.DataAccess.DB.Entities;

using Dorleria.NetExam.Controls.Tests;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.TestGenerator;

using SharedNetExam;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.ViewModels
{
    public class ReportQuestionBlockViewModel : QuestionBlockViewModel
    {
        public static readonly PropertyData QuestionListProperty = RegisterProperty(nameof(ReportQuestionBlockViewModel.QuestionList), typeof(FastObservableCollection<ReportQuestionViewModel>));

        public FastObservableCollection<ReportQuestionViewModel> QuestionList
        {
            get
            {
                return GetValue<FastObservableCollection<ReportQuestionViewModel>>(QuestionListProperty);
            }
            set
            {
                SetValue(QuestionListProperty, value);
            }
        }

        protected ReportQuestionBlockViewModel() : base()
        {
        }

        public ReportQuestionBlockViewModel(TestingBlock testingBlock, ETestTypes testType, bool shuffleAnswersOnClientSide, IQuestionService questionService) : base(testingBlock)
        {
            QuestionList = new FastObservableCollection<ReportQuestionViewModel>();
            using (QuestionList.SuspendChangeNotifications())
            {
                // Distinct makes one lookup per question even when the block repeats it.
                // ToDictionary throws if the service returns two questions with the same Id, and
                // the indexer below throws if an id comes back missing.
                var questionsByIds = questionService.GetQuestionsByIds(TestingBlock.QuestionList
         .Select(q => q.QuestionId).Distinct().ToList()).ToDictionary(k => k.Id, v => v);

                // Order follows TestingBlock.QuestionList, and each entry gets its own contract.
                // When shuffling is on, answers are shuffled per entry.
                QuestionList.AddItems(TestingBlock.QuestionList.Select(q =>
            {
                var questionContract = questionService.QuestionToQuestionContract(questionsByIds[q.QuestionId], shuffleAnswersOnClientSide);
                questionContract.Num = q.QuestionNumber;
                questionContract.QuestionNum = q.QuestionNumber;
                var vm = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<ReportQuestionViewModel>(questionContract, q, testType);
                return vm;
            }));
                // Inserted after the real questions, so it pushes them one place down. For
                // example, three questions give a list of four with the fake item at index 0.
                QuestionList.Insert(0, TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<FakeQuestionViewModel>());
                SectionName = GetSectionName(testingBlock.BlockType);
            }
        }
    }
}
