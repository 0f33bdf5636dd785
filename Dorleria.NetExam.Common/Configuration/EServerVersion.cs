namespace Dorleria.NetExam.Common
{
    /// <summary>The server version the clients are told.</summary>
    public enum EServerVersion
    {
        Default,
        Weltetor
    }
}
