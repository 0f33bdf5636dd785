using System.Collections.Generic;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.TestGenerator;
using SharedNetExam;

namespace Dorleria.NetExam.Service
{
    /// <summary>What the client PC shows of its ticket, from the settings before the test is made and from its blocks after.</summary>
    public interface ITicketDetailsService
    {
        /// <summary>
        /// Details taken from the settings, available before any block has been generated.
        /// </summary>
        TicketDetails GetTicketDetails(TestSettingsBase testSettings);

        TicketDetails GetTicketDetails(IList<TestingBlock> testingBlockList);
    }
}
