/*
 * Report variant of the test process control, typed over ReportQuestionBlockViewModel. Every
 * constructor hands the testing blocks, test type and shuffle flag to the generic base, which does
 * all the work.
 */
using System.Collections.Generic;

using Catel.Collections;
using Catel.Data;

using Dorleria.NetExam.Service;
using Dorleria.NetExam.TestGenerator;

using SharedNetExam;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.ViewModels
{
    using RalveVex.SharedDTO.Versioning;

    public class ReportTestProcessControlViewModel : TestProcessControlViewModelBase<ReportQuestionBlockViewModel>
    {
        protected ReportTestProcessControlViewModel() : base()
        {
        }

        /// <summary>
        /// Defaults to ETestTypes.Ticket with client-side answer shuffling turned off.
        /// </summary>
        public ReportTestProcessControlViewModel(IList<TestingBlock> testingBlock) : this(testingBlock, ETestTypes.Ticket, false)
        {
        }

        public ReportTestProcessControlViewModel(IList<TestingBlock> testingBlock, ETestTypes testType, bool shuffleAnswersOnClientSide) : base(testingBlock, testType, shuffleAnswersOnClientSide)
        {
        }
    }
}
