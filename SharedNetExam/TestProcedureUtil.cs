using System.Collections.Generic;

namespace SharedNetExam.Legacy
{
    public static class TestProcedureUtil
    {
        /// <summary>The kind of test each way of running it belongs to.</summary>
        public static readonly IReadOnlyDictionary<ETestProcedures, ETestTypes> TestProcedureToTestTypeDictionary = new Dictionary<ETestProcedures, ETestTypes>
        {
            { ETestProcedures.TopicTest, ETestTypes.Themes },
            { ETestProcedures.TestByUserTests, ETestTypes.Custom },
            { ETestProcedures.TestByTickets, ETestTypes.Ticket },
            { ETestProcedures.TestByTicketsWithoutManualCheck, ETestTypes.Ticket },
            { ETestProcedures.InnerExamByTestSet, ETestTypes.InnerExam },
            { ETestProcedures.InnerExamByTestSetWithoutManualCheck, ETestTypes.InnerExam },
        };
    }
}
