using System;
using System.ServiceModel;

namespace SharedNetExam.WCF
{
    /// <summary>What the exam service calls on a client PC.</summary>
    public interface INetExamServiceCallback
    {
        /// <summary>"Is it you": the student's data, to be confirmed with ConfirmData.</summary>
        [OperationContract]
        void RequestDataApprovement(ClientInfo clientInfo);

        [OperationContract]
        void UpdateTimeout(TimeSpan timeout);

        [OperationContract]
        void RequestStopExam(bool incorrectData);

        [OperationContract]
        void NotifySessionFinished();

        [OperationContract]
        void RequestShutdown();

        [OperationContract]
        void RequestShutdownPC();
    }
}
