using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.Common;
using NLog;
using SharedNetExam;
using SharedNetExam.WCF;

namespace NetExamService
{
    /// <summary>The client PCs connected to the exam service, and the events the instructor's session listens to.</summary>
    public static class NetExamClientManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly object Sync = new object();
        private static readonly Dictionary<string, DateTime> BannedPCs = new Dictionary<string, DateTime>();

        public static event Action<NetExamClient> OnClientConnect;
        public static event Action<NetExamClient> OnClientDisconnect;
        public static event Action<ClientInfo> OnClientWhoIs;
        public static event Action<string> OnClientUpdate;
        public static event Action<NetExamClient> OnClientGetNewTicket;

        public static List<NetExamClient> Clients { get; } = new List<NetExamClient>();

        public static int MaxConnections { get; private set; }

        public static EServerVersion ServerVersion { get; private set; }

        public static void Initialize(int maxConnections, EServerVersion serverVersion)
        {
            MaxConnections = maxConnections;
            ServerVersion = serverVersion;
        }

        public static NetExamClient GetClient(string id)
        {
            lock (Sync)
                return Clients.FirstOrDefault(c => c.ID == id);
        }

        /// <summary>Connects a PC by its number (1 to MaxConnections); a PC banned for a while is refused, a number already taken is taken over.</summary>
        public static NetExamClient Register(string id, string uniquePCIdentifier, INetExamServiceCallback callback)
        {
            NetExamClient client, old;
            lock (Sync)
            {
                if (!int.TryParse(id, out var num) || num < 1 || num > MaxConnections)
                {
                    Logger.Warn("CLIENT REGISTRATION refused: number {0}", id);
                    return null;
                }
                if (uniquePCIdentifier != null && BannedPCs.TryGetValue(uniquePCIdentifier, out var until) && until > DateTime.Now)
                {
                    Logger.Warn("CLIENT REGISTRATION refused: PC {0} is banned", uniquePCIdentifier);
                    return null;
                }
                old = Clients.FirstOrDefault(c => c.ID == id);
                Clients.Remove(old);
                client = new NetExamClient(id, uniquePCIdentifier, callback);
                Clients.Add(client);
            }
            Logger.Info("CLIENT REGISTRATION {0} ({1})", id, uniquePCIdentifier);
            if (old != null)
                OnClientDisconnect?.Invoke(old);
            OnClientConnect?.Invoke(client);
            return client;
        }

        public static void Uninitalize(NetExamClient client)
        {
            lock (Sync)
                Clients.Remove(client);
        }

        public static void InvokeOnClientDisconnectEvent(NetExamClient client) => OnClientDisconnect?.Invoke(client);

        /// <summary>Drops every connection of the PC and refuses it for the given time (the PC is being switched off).</summary>
        public static void BanPC(string uniquePCIdentifier, TimeSpan period)
        {
            List<NetExamClient> dropped;
            lock (Sync)
            {
                BannedPCs[uniquePCIdentifier] = DateTime.Now + period;
                dropped = Clients.Where(c => c.UniquePCIndentifier == uniquePCIdentifier).ToList();
            }
            dropped.ForEach(c => c.Unregister());
        }

        internal static void InvokeOnClientWhoIs(ClientInfo clientInfo) => OnClientWhoIs?.Invoke(clientInfo);

        internal static void InvokeOnClientUpdate(string id) => OnClientUpdate?.Invoke(id);

        internal static void InvokeOnClientGetNewTicket(NetExamClient client) => OnClientGetNewTicket?.Invoke(client);
    }
}
