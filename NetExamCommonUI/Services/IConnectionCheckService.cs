namespace NetExamCommonUI.Services
{
    public interface IConnectionCheckService
    {
        /// <summary>Tries the server at the given name and port; the result says whether it answered as expected.</summary>
        ConnectionResult TryConnect(string serverName, int port, params object[] additionalParameters);
    }
}
