/*
 * Server-side record of one connected client PC: its testing status, tickets and answer blocks,
 * plus the callback the server uses to send commands to the client. The server installs request
 * handlers and ticket factories on it. CreateTicket and CreateBonusTicket run those factories, and
 * TakeAnswers copies the student's selections onto the stored questions and grades them.
 * ChangeTestingStatus raises the per-client event first and then the static event shared by all
 * clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.Toolkit.Patterns;
using SharedNetExam;
using SharedNetExam.WCF;

namespace NetExamService
{
    /// <summary>A connected client PC: its exam state on the server, the server's calls to it and what the server installs to answer it.</summary>
    public class NetExamClient
    {
        private readonly INetExamServiceCallback _callback;

        public NetExamClient(string id, string uniquePCIndentifier, INetExamServiceCallback callback)
        {
            ID = id;
            UniquePCIndentifier = uniquePCIndentifier;
            _callback = callback;
        }

        /// <summary>
        /// Static, so one subscription sees status changes of every client; handlers stay attached
        /// until removed.
        /// </summary>
        public static event Action<NetExamClient, ClientTestingStatus> BroadcastClientTestingStatusChanged;

        public event Action<NetExamClient, ClientTestingStatus> OnClientTestingStatusChanged;

        public event EventHandler ResetTimeoutRequest;

        public string ID { get; }

        public string UniquePCIndentifier { get; }

        /// <summary>
        /// Setting this directly raises neither status event; ChangeTestingStatus raises both.
        /// </summary>
        public ClientTestingStatus ClientTestingStatus { get; set; }

        public TicketContract Ticket { get; set; }

        public TicketContract TicketBonus { get; set; }

        public List<int> Blocks { get; set; } = new List<int>();

        /// <summary>The student is in the middle of a test (from the confirmation of the data to the end of the bonus ticket).</summary>
        public bool IsInteracting =>
            ClientTestingStatus != ClientTestingStatus.None && ClientTestingStatus != ClientTestingStatus.Success
            && ClientTestingStatus != ClientTestingStatus.Fail && ClientTestingStatus != ClientTestingStatus.ViewErrors;

        public Action TicketRequest { get; set; }

        public Action RandomTicketRequest { get; set; }

        public LambdaFactory<TicketContract> TicketFactory { get; set; }

        public LambdaFactory<TicketContract> BonusTicketFactory { get; set; }

        public TicketDetails TicketDetails { get; set; }

        /// <summary>
        /// These calls pass straight to the callback given at construction.
        /// </summary>
        public void RequestDataApprovement(ClientInfo clientInfo) => _callback.RequestDataApprovement(clientInfo);

        public void UpdateTimeout(TimeSpan timeout) => _callback.UpdateTimeout(timeout);

        public void RequestStopExam(bool incorrectData) => _callback.RequestStopExam(incorrectData);

        public void NotifySessionFinished() => _callback.NotifySessionFinished();

        public void RequestShutdown() => _callback.RequestShutdown();

        public void RequestShutdownPC() => _callback.RequestShutdownPC();

        /// <summary>Drops the PC from the service, as when its connection is lost.</summary>
        public void Unregister()
        {
            NetExamClientManager.Uninitalize(this);
            NetExamClientManager.InvokeOnClientDisconnectEvent(this);
        }

        internal void ChangeTestingStatus(ClientTestingStatus status)
        {
            ClientTestingStatus = status;
            OnClientTestingStatusChanged?.Invoke(this, status);
            BroadcastClientTestingStatusChanged?.Invoke(this, status);
        }

        /// <summary>
        /// Stores and returns the new ticket; without a factory the client gets an empty
        /// TicketContract.
        /// </summary>
        internal TicketContract CreateTicket() => Ticket = TicketFactory?.Create() ?? new TicketContract();

        internal TicketContract CreateBonusTicket() => TicketBonus = BonusTicketFactory?.Create() ?? new TicketContract();

        /// <summary>Takes the student's choices into the questions of the ticket (or of the bonus ticket) the server keeps.</summary>
        internal void TakeAnswers(IEnumerable<QuestionContract> answered)
        {
            // Main ticket questions come first and bonus questions after; a missing ticket adds
            // nothing.
            var questions = (Ticket?.Questions ?? new List<QuestionContract>()).Concat(TicketBonus?.Questions ?? new List<QuestionContract>()).ToList();
            foreach (var answer in answered)
            {
                // LastOrDefault prefers the bonus ticket when both tickets hold a question with
                // the same ID.
                var question = questions.LastOrDefault(q => q.ID == answer.ID);
                // Answers to questions the server does not hold are skipped.
                if (question == null)
                    continue;
                foreach (var a in question.Answers)
                    a.IsUserSelected = answer.Answers.Any(x => x.Num == a.Num && x.IsUserSelected);
                question.IsAnswered = question.Answers.Any(a => a.IsUserSelected);
                // Correct only when answered and every answer's selection matches its IsCorrect
                // flag; for example, with correct answers {1,3} and chosen {1}, this gives false.
                question.IsAnswerCorrect = question.IsAnswered && question.Answers.All(a => a.IsCorrect == a.IsUserSelected);
            }
        }

        internal void RaiseResetTimeoutRequest() => ResetTimeoutRequest?.Invoke(this, EventArgs.Empty);
    }
}
