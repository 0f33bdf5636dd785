/*
 * Exposes the exam operations that client PCs call over WCF. One shared service instance takes
 * concurrent calls, so every operation names its PC by id and is routed to that PC's
 * NetExamClient, kept by NetExamClientManager. Register binds the caller's callback channel to the
 * id. Later calls find the client through Client, which faults for an unknown id, while Unregister
 * simply ignores one. Ticket, answer, status and timeout requests are passed on to the client
 * object or to the manager.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using NLog;
using SharedNetExam;
using SharedNetExam.WCF;

namespace NetExamService
{
    /// <summary>The exam service the client PCs call: one object for all PCs, each call naming its PC.</summary>
    [WcfBaselineDiagnostics]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class NetExamService : INetExamService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Called on each Register rather than stored at construction, because the default lambda
        /// reads OperationContext.Current, which only exists while a call runs; ServiceManager
        /// builds the instance before the host opens.
        /// </summary>
        private readonly Func<INetExamServiceCallback> _callback;

        public NetExamService()
            : this(() => OperationContext.Current.GetCallbackChannel<INetExamServiceCallback>())
        {
        }

        /// <summary>A service whose PCs are answered through the given callback (the caller's channel over WCF).</summary>
        public NetExamService(Func<INetExamServiceCallback> callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// Returns true when the manager hands back a client; the callback is resolved here, inside
        /// the call, so it is the registering PC's channel.
        /// </summary>
        public bool Register(string id, string uniquePcIdentifier) => NetExamClientManager.Register(id, uniquePcIdentifier, _callback()) != null;

        public void Unregister(string id) => NetExamClientManager.GetClient(id)?.Unregister();

        public void ConfirmData(ClientInfo clientInfo)
        {
            Logger.Info("CLIENT CALLBACK ConfirmData {0} IsOk={1}", clientInfo.ID, clientInfo.IsOk);
            NetExamClientManager.InvokeOnClientWhoIs(clientInfo);
        }

        public void SetTestingStatus(string id, ClientTestingStatus status)
        {
            Logger.Info("CLIENT CALLBACK SetTestingStatus {0} {1}", id, status);
            Client(id).ChangeTestingStatus(status);
        }

        public TicketContract GetTicket(string id) => Client(id).CreateTicket();

        public TicketContract GetBonusTicket(string id) => Client(id).CreateBonusTicket();

        public TicketDetails GetTicketDetails(string id) => Client(id).TicketDetails;

        public void SendAnswers(string id, List<QuestionContract> questions) => Client(id).TakeAnswers(questions);

        /// <summary>
        /// If the client has no delegate set for this request, the call does nothing.
        /// </summary>
        public void RequestTicket(string id) => Client(id).TicketRequest?.Invoke();

        public void RequestRandomTicket(string id) => Client(id).RandomTicketRequest?.Invoke();

        public void RequestNewTicket(string id) => NetExamClientManager.InvokeOnClientGetNewTicket(Client(id));

        public void Update(string id) => NetExamClientManager.InvokeOnClientUpdate(id);

        public void ResetTimeout(string id) => Client(id).RaiseResetTimeoutRequest();

        /// <summary>
        /// An unregistered id raises a FaultException, which reaches the calling PC as a fault
        /// rather than a null reference on the server.
        /// </summary>
        private static NetExamClient Client(string id) =>
            NetExamClientManager.GetClient(id) ?? throw new FaultException($"Client {id} is not registered");
    }
}
