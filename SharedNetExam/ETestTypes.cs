namespace SharedNetExam
{
    /// <summary>The kinds of test the instructor picks (the names TestTypeService offers); older names stand beside the current ones.</summary>
    public enum ETestTypes
    {
        Themes, Custom, Ticket, InnerExam,
        ThemeBloks = Themes, CustomTest = Custom, FirstLessone = InnerExam,
        InnerTest = Themes, Schedule = Custom, Methods = Ticket, Exam = InnerExam, Knowledge = Themes
    }
}
