namespace SharedNetExam.Legacy
{
    /// <summary>How a test is run (TestSettingsBase.TestProcedure, Exam.Metodik).</summary>
    public enum ETestProcedures
    {
        TopicTest, TestByTickets, TestByTicketsWithoutManualCheck, TestByUserTests, InnerExamByTestSet, InnerExamByTestSetWithoutManualCheck
    }
}
