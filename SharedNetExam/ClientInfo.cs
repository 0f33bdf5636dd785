/*
 * Carries the data of the "is it you" exchange: the server passes it in RequestDataApprovement,
 * and the client PC sends it back through ConfirmData.
 */
using System;
using SharedNetExam.Legacy;

namespace SharedNetExam.WCF
{
    /// <summary>The student and the test settings a client PC shows for confirmation ("is it you"); it answers with IsOk.</summary>
    public class ClientInfo
    {
        public string ID { get; set; }
        public Guid StudentId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// TestProcedure holds one of the ETestProcedures values, which TestProcedureUtil maps to
        /// and from ETestTypes.
        /// </summary>
        public ETestProcedures TestProcedure { get; set; }
        public string CategoryName { get; set; }
        public DateTime? Birthday { get; set; }
        public string UniqueID { get; set; }
        public bool IsExam { get; set; }
        public bool ExplicitTicket { get; set; }
        public string TicketCategory { get; set; }
        public TimeSpan TimeOut { get; set; }
        public string TestName { get; set; }
        public string InspectorName { get; set; }
        public bool ShowErrors { get; set; }
        public bool AllowAnswerAllQuestion { get; set; }
        public bool IsCanNewTicket { get; set; }
        public int ErrorCount { get; set; }
        /// <summary>
        /// IsOk carries the student's answer back, while the other fields describe the student and
        /// the test.
        /// </summary>
        public bool IsOk { get; set; }
    }
}
