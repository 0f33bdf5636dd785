/*
 * Holds a ticket as sent to a client PC, and Questions starts as an empty list, not null.
 */
using System;
using System.Collections.Generic;

namespace SharedNetExam.WCF
{
    public class TicketContract
    {
        public Guid ID { get; set; }

        /// <summary>Questions per block of the ticket.</summary>
        public int BlockLength { get; set; }

        public IList<QuestionContract> Questions { get; set; } = new List<QuestionContract>();
    }
}
