/*
 * Hosts one NetExamService instance over WCF net.tcp, at an address built from the machine name,
 * the configured port and the shared service name. The static constructor connects on first use of
 * the class. Connect can be called again to close and rebuild the host. Errors while opening are
 * swallowed, so callers check IsOpen.
 */
using System.ServiceModel;
using Dorleria.NetExam.Infrastructure.Services;
using Microsoft.Practices.Unity;
using NetExam.Settings;

namespace NetExam.Service
{
    public static class NetExamServiceHost
    {
        private static NetExamService.NetExamService _netExamSrv;
        public static ServiceHost SrvHost;

        static NetExamServiceHost()
        {
            Connect();
        }

        public static void Connect()
        {
            // On reconnect, the old host is closed only if it is open, then dropped.
            if (_netExamSrv != null)
            {
                if (IsOpen)
                {
                    SrvHost.Close();
                }
                _netExamSrv = null;
                SrvHost = null;
            }

            _netExamSrv = new NetExamService.NetExamService
            {
                ImageGetterCallback = id => ObjectFactory.Resolve<IImagesService>().GetUserImageOrDefault(id).BigImage
            };
            SrvHost = new ServiceHost(_netExamSrv);

            // Any exception from adding the endpoint or opening is ignored, leaving the host in a
            // state that IsOpen reports as false.
            try
            {
                SrvHost.AddServiceEndpoint(typeof (SharedNetExam.WCF.INetExamService),
                    SharedNetExam.SrvParams.SrvBinding,
                    "net.tcp://" + System.Environment.MachineName + ":" + ServiceSettings.Current.Port + "/" + SharedNetExam.SrvParams.SrvName);
                SrvHost.Open();
            }
            catch { }
        }

        public static bool IsOpen
        {
            get { return SrvHost.State == CommunicationState.Opened; }
        }
    }
}
