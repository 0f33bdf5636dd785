using System;
using System.ServiceModel;

namespace SharedNetExam
{
    /// <summary>The binding and the name of the exam service, the same on the server and on the client PCs.</summary>
    public static class SrvParams
    {
        public static string SrvName => "NetExamService";

        public static NetTcpBinding SrvBinding => new NetTcpBinding(SecurityMode.None)
        {
            MaxReceivedMessageSize = int.MaxValue,
            ReceiveTimeout = TimeSpan.MaxValue,
            SendTimeout = TimeSpan.FromMinutes(1)
        };
    }
}
