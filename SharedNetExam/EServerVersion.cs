namespace SharedNetExam
{
    /// <summary>The product the exam service serves (its product configuration).</summary>
    public enum EServerVersion { Default, Weltetor }
}
