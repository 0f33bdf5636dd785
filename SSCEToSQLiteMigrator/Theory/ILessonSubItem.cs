namespace Common.NetExam
{
    /// <summary>
    /// A part of a lesson: a theory article or a question.
    /// </summary>
    public interface ILessonSubItem
    {
        ILessonItem Parent { get; set; }
    }
}
