/*
 * Supplies sample objects: an empty ticket-contract subclass, and a test named "Test" with a fresh
 * view model and a fixed ticket.
 */
using System;
using Dorleria.NetExam.Controls.Tests;
using Dorleria.NetExam.DB.Entities;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.Controls
{
    public class DesignTimeTicketContract : TicketContract
    {
        public DesignTimeTicketContract()
        {

        }
    }
    public class DesignTimeTest : Test
    {
        public DesignTimeTest()
          : base("Test", new TestControlViewModel())
        {
            // A fixed GUID and header give bound views the same ticket identity and title every
            // time.
            Ticket = new Ticket
            {
                Id = new Guid("738cf973-0f00-4fac-887b-e8f8d2370e25"),
                Name = "Test header"
            };
        }
    }
}
