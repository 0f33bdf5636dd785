using System;
using System.ServiceModel;
using NLog;
using SharedNetExam;
using SharedNetExam.WCF;

namespace NetExamService
{
    /// <summary>Hosts the exam service at the root path (net.tcp://machine:port/) under the service name.</summary>
    public static class ServiceManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static ServiceHost _host;

        public static bool IsOpen => _host?.State == CommunicationState.Opened;

        /// <summary>The services are being stopped (the program closes): lost connections are not to be answered any more.</summary>
        public static bool IsClosing { get; private set; }

        public static void StartServices(string rootPath)
        {
            StopServices();
            IsClosing = false;
            var host = new ServiceHost(new NetExamService(), new Uri(rootPath));
            host.AddServiceEndpoint(typeof(INetExamService), SrvParams.SrvBinding, SrvParams.SrvName);
            host.Open();
            _host = host;
            Logger.Info("Service opened at {0}{1}", rootPath, SrvParams.SrvName);
        }

        public static void StopServices()
        {
            IsClosing = true;
            var host = _host;
            _host = null;
            if (host == null)
                return;
            try
            {
                host.Close(TimeSpan.FromSeconds(5));
            }
            catch (Exception e) when (e is CommunicationException || e is TimeoutException)
            {
                Logger.Warn(e, "StopServices");
                host.Abort();
            }
        }
    }
}
