using System.Collections.Generic;
using Dorleria.NetExam.Models;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.TestGenerator
{
    /// <summary>Makes the blocks of a test from its settings, and the bonus block after wrong answers.</summary>
    public interface ITestGenerator
    {
        IList<TestingBlock> GenerateTest(TestSettingsBase testSettings);

        string GetTestName(TestSettingsBase testSettings);

        /// <summary>
        /// Builds a bonus block from questionList; blockNum numbers the new block.
        /// </summary>
        TestingBlock GenerateBonusTicket(IList<QuestionContract> questionList, int blockNum);
    }
}
