// Stand-in for the client program of the classroom PCs (not in this repository): one PC registers with its number, shows the
// student's data for confirmation, takes its ticket, answers, judges itself (Success, Fail, TryMore with a bonus ticket) and
// obeys the server's calls. Every call and answer passes through the data contracts' serializer, as over the wire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using SharedNetExam;
using SharedNetExam.WCF;

namespace NetExamClient
{
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class ClientPC : INetExamServiceCallback
    {
        private readonly INetExamService _service;

        /// <summary>A PC with its number; connect opens the service for this PC's callback (a channel, or the service object in the same process).</summary>
        public ClientPC(string number, string pcIdentifier, Func<INetExamServiceCallback, INetExamService> connect)
        {
            Number = number;
            PcIdentifier = pcIdentifier;
            _service = connect(this);
        }

        public string Number { get; }
        public string PcIdentifier { get; }
        public ClientInfo Student { get; private set; }
        public TicketContract Ticket { get; private set; }
        public TicketContract BonusTicket { get; private set; }
        public TicketDetails Details { get; private set; }
        public ClientTestingStatus Status { get; private set; }
        public List<TimeSpan> Timeouts { get; } = new List<TimeSpan>();
        public bool StopRequested { get; private set; }
        public bool SessionFinished { get; private set; }
        public bool ShutdownRequested { get; private set; }
        public bool ShutdownPCRequested { get; private set; }

        public bool Register() => _service.Register(Number, PcIdentifier);

        /// <summary>The student confirms (or refuses) the data shown, then reads the instructions.</summary>
        public void Confirm(bool isOk = true)
        {
            var info = Wire(Student);
            info.IsOk = isOk;
            _service.ConfirmData(info);
            if (!isOk)
                return;
            Report(ClientTestingStatus.WaitIsItYou);
            Report(ClientTestingStatus.ViewInfo);
        }

        public void StartTicket()
        {
            Ticket = Wire(_service.GetTicket(Number));
            Details = Wire(_service.GetTicketDetails(Number));
            Report(ClientTestingStatus.ProcessingTicket);
        }

        /// <summary>Answers every question, the first wrongCount of them with the first wrong answer.</summary>
        public void Answer(int wrongCount) => Answer(Ticket, wrongCount);

        /// <summary>Ends the ticket: no error is a success, errors within the allowed count ask for a bonus ticket, more fail.</summary>
        public ClientTestingStatus Finish()
        {
            var errors = Errors(Ticket);
            Report(errors > Student.ErrorCount ? ClientTestingStatus.Fail : errors > 0 ? ClientTestingStatus.TryMore : ClientTestingStatus.Success);
            return Status;
        }

        public void StartBonus()
        {
            BonusTicket = Wire(_service.GetBonusTicket(Number));
            Report(ClientTestingStatus.ProcessingTicketBonus);
        }

        public void AnswerBonus(int wrongCount) => Answer(BonusTicket, wrongCount);

        /// <summary>Any error in the bonus ticket fails.</summary>
        public ClientTestingStatus FinishBonus()
        {
            Report(Errors(BonusTicket) > 0 ? ClientTestingStatus.Fail : ClientTestingStatus.Success);
            return Status;
        }

        public void Unregister() => _service.Unregister(Number);

        public void RequestDataApprovement(ClientInfo clientInfo) => Student = Wire(clientInfo);

        /// <summary>The remaining time; when it runs out during the ticket, the ticket ends with the answers given.</summary>
        public void UpdateTimeout(TimeSpan timeout)
        {
            lock (Timeouts)
            {
                Timeouts.Add(timeout);
                if (timeout > TimeSpan.Zero || Status != ClientTestingStatus.ProcessingTicket)
                    return;
            }
            Finish();
        }

        public void RequestStopExam(bool incorrectData)
        {
            StopRequested = true;
            Status = ClientTestingStatus.None;
        }

        public void NotifySessionFinished() => SessionFinished = true;

        public void RequestShutdown() => ShutdownRequested = true;

        public void RequestShutdownPC() => ShutdownPCRequested = true;

        private void Answer(TicketContract ticket, int wrongCount)
        {
            var questions = ticket.Questions.ToList();
            for (var i = 0; i < questions.Count; i++)
                foreach (var answer in questions[i].Answers)
                    answer.IsUserSelected = i < wrongCount ? answer == questions[i].Answers.First(a => !a.IsCorrect) : answer.IsCorrect;
            _service.SendAnswers(Number, Wire(questions));
        }

        private static int Errors(TicketContract ticket) =>
            ticket.Questions.Count(q => !q.Answers.Any(a => a.IsUserSelected) || q.Answers.Any(a => a.IsCorrect != a.IsUserSelected));

        private void Report(ClientTestingStatus status)
        {
            Status = status;
            _service.SetTestingStatus(Number, status);
        }

        private static T Wire<T>(T value)
        {
            if (value == null)
                return value;
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
