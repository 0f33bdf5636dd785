namespace SharedNetExam.Legacy
{
    /// <summary>How a test is run (TestSettingsBase.TestProcedure); stored as Exam.Metodik.</summary>
    public enum ETestProcedures
    {
        Training,
        InternalTest,
        Method,
        Exam,
        TopicTest,
        TestByUserTests,
        TestByTickets,
        TestByTicketsWithoutManualCheck,
        InnerExamByTestSet,
        InnerExamByTestSetWithoutManualCheck,
        UserSelectedThemeTicketQuestions
    }
}
