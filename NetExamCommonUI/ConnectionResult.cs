/*
 * Result of a connection attempt: a status and a message, both set once in the constructor.
 */
using NetExamCommonUI.Enums;

namespace NetExamCommonUI
{
    public class ConnectionResult
    {
        public ConnectionResult(EStatusConnection status, string message)
        {
            Status = status;
            Message = message;
        }

        public EStatusConnection Status { get; }

        public string Message { get; }
    }
}
