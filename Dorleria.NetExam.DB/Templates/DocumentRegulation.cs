namespace Dorleria.NetExam.Templates
{
    /// <summary>
    /// Регламент документа об обучении и стажировке (ExamArchiveEntry.DocumentRegulation).
    /// </summary>
    public enum DocumentRegulation
    {
        EJuly1999,
        ESeptember2022
    }
}
