/*
 * Concrete question-block view model for testing, which passes the block, test type, shuffling
 * flag and question service unchanged to QuestionBlockViewModel, plus a design-time subclass that
 * fills itself with placeholder questions.
 */
using Catel.Collections;
using Catel.IoC;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.TestGenerator;
using Dorleria.Toolkit.Localization;
using RalveVex.SharedDTO;
using SharedNetExam;

namespace Dorleria.NetExam.ViewModels
{
    public class TestingBlockViewModel : QuestionBlockViewModel
    {
        public TestingBlockViewModel()
        {
        }

        public TestingBlockViewModel(TestingBlock testingBlock, ETestTypes testType, bool shuffleAnswersOnClientSide,
            IQuestionService questionService)
            : base(testingBlock, testType, shuffleAnswersOnClientSide, questionService)
        {
        }
    }

    public class DesignTimeTestingBlockViewModel : TestingBlockViewModel
    {
        public DesignTimeTestingBlockViewModel()
        {
            QuestionList = new FastObservableCollection<QuestionViewModel>();
            // Twenty placeholder questions, each marked ThemeBloks, give the designer a populated
            // list without any service.
            for (int j = 0; j < 20; j++)
            {
                QuestionList.Add(new DesignTimeQuestionViewModel() { TestType = ETestTypes.ThemeBloks });
            }
        }
    }
}
