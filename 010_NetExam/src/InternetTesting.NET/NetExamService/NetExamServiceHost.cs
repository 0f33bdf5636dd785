/*
 * Hosts the NetExamService object as a WCF service on a net.tcp endpoint built from the machine
 * name, the configured port and SrvParams.SrvName. The static constructor connects on first use.
 * Connect can be called again to replace the host.
 */
using System;
using System.ServiceModel;
using System.Threading;
using NetExamService;
using SharedNetExam;

namespace NetExam.Service
{
    public static class NetExamServiceHost
    {
        private static NetExamService.NetExamService NetExamSrv;
        public static ServiceHost SrvHost;

        static NetExamServiceHost()
        {
            Connect();
        }

        public static void Connect()
        {
            if (NetExamSrv != null)
            {
                if (IsOpen)
                {
                    SrvHost.Close();
                }
                NetExamSrv = null;
                SrvHost = null;
            }

            // Passes the caller's SynchronizationContext, which may be null off a UI thread. Any
            // exception while adding the endpoint or opening is swallowed, so IsOpen is the way to
            // check the outcome.
            NetExamSrv = new NetExamService.NetExamService(SynchronizationContext.Current);
            SrvHost = new ServiceHost(NetExamSrv);

            try
            {
                SrvHost.AddServiceEndpoint(typeof(INetExamService), SrvParams.SrvBinding,
                                           @"net.tcp://" + Environment.MachineName + @":" + NetExam.Settings.ServiceSettings.Current.Port + @"/" + SrvParams.SrvName);
                SrvHost.Open();
            }
            catch
            {
            }
        }

        public static bool IsOpen => SrvHost.State == CommunicationState.Opened;
    }
}
