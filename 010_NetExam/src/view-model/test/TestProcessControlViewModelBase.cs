/*
 * Specializes the test-process view model for TestingBlockViewModel blocks, forwarding the block
 * list, test type and client-side answer shuffling to the generic base, and adds a design-time
 * variant for the designer.
 */
using System.Collections.Generic;
using Catel.Collections;
using Catel.IoC;
using Catel.MVVM;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.TestGenerator;
using SharedNetExam;

namespace Dorleria.NetExam.ViewModels
{
    public class TestProcessControlViewModel : TestProcessControlViewModelBase<TestingBlockViewModel>
    {
        protected TestProcessControlViewModel()
        {
        }

        public TestProcessControlViewModel(IList<TestingBlock> testingBlockList, ETestTypes testType,
            bool shuffleAnswersOnClientSide) : base(testingBlockList, testType, shuffleAnswersOnClientSide)
        {
        }
    }

    public class DesignTimeTestProcessControlViewModel : TestProcessControlViewModel
    {
        /// <summary>
        /// Uses the parameterless base constructor, then stores the blocks and adds one placeholder
        /// DesignTimeTestingBlockViewModel per block, ignoring each block's content; testType is
        /// not used.
        /// </summary>
        public DesignTimeTestProcessControlViewModel(IList<TestingBlock> testingBlockList, ETestTypes testType)
        {
            TestingBlockList = testingBlockList;
            foreach (TestingBlock tBlock in TestingBlockList)
            {
                QuestionBlockListViewModel.Add(new DesignTimeTestingBlockViewModel());
            }
        }
    }
}
