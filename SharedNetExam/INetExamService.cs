using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace SharedNetExam.WCF
{
    /// <summary>What a client PC calls on the exam service; each call names the PC by its number.</summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INetExamServiceCallback))]
    public interface INetExamService
    {
        /// <summary>Connects the PC with its number and its PC identifier; false when the number or the PC is refused.</summary>
        [OperationContract]
        bool Register(string id, string uniquePcIdentifier);

        [OperationContract]
        void Unregister(string id);

        /// <summary>The student's answer to RequestDataApprovement.</summary>
        [OperationContract]
        void ConfirmData(ClientInfo clientInfo);

        [OperationContract]
        void SetTestingStatus(string id, ClientTestingStatus status);

        [OperationContract]
        TicketContract GetTicket(string id);

        [OperationContract]
        TicketContract GetBonusTicket(string id);

        [OperationContract]
        TicketDetails GetTicketDetails(string id);

        /// <summary>The student's answers (AnswerContract.IsUserSelected) to questions of the ticket or of the bonus ticket.</summary>
        [OperationContract]
        void SendAnswers(string id, List<QuestionContract> questions);

        /// <summary>The student asks the instructor for a test.</summary>
        [OperationContract]
        void RequestTicket(string id);

        /// <summary>The student asks for another random ticket.</summary>
        [OperationContract]
        void RequestRandomTicket(string id);

        /// <summary>The student asks for a new ticket after the end of one.</summary>
        [OperationContract]
        void RequestNewTicket(string id);

        /// <summary>The PC asks the server to update its state.</summary>
        [OperationContract]
        void Update(string id);

        /// <summary>The PC asks for its remaining time again.</summary>
        [OperationContract]
        void ResetTimeout(string id);
    }
}
