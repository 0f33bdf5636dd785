namespace SharedNetExam
{
    /// <summary>The kinds of test the instructor picks (the names TestTypeService offers).</summary>
    public enum ETestTypes { ThemeBloks, CustomTest, Ticket, FirstLessone }
}
