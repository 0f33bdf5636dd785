namespace Common.NetExam
{
    /// <summary>
    /// A lesson: a theory chapter or a test.
    /// </summary>
    public interface ILessonItem
    {
        System.Guid Id { get; set; }
    }
}
