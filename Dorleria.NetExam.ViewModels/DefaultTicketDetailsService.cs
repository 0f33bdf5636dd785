/*
 * Builds the TicketDetails block list either from the session settings or from generated testing
 * blocks.
 */
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.TestGenerator;
using SharedNetExam;

namespace Dorleria.NetExam.Service
{
    /// <summary>What the client PC shows of a driving-school ticket: the kind of test, then the blocks by name.</summary>
    public class DefaultTicketDetailsService : ITicketDetailsService
    {
        /// <summary>
        /// Produces one block named after the selected testing type, with a null name when none is
        /// selected and no question ids.
        /// </summary>
        public TicketDetails GetTicketDetails(TestSettingsBase testSettings) => new TicketDetails
        {
            BlockList = new List<GimsBlockContract> { new GimsBlockContract { Name = testSettings.SelectedTestingType?.Name } }
        };

        /// <summary>
        /// Produces one block per testing block, in order, keeping its name, SubsectionId and
        /// question ids; an empty list gives an empty block list.
        /// </summary>
        public TicketDetails GetTicketDetails(IList<TestingBlock> testingBlockList) => new TicketDetails
        {
            BlockList = testingBlockList.Select(b => new GimsBlockContract
            {
                Name = b.Name,
                SubsectionId = b.SubsectionId,
                QuestionIdList = b.QuestionList.Select(q => q.QuestionId).ToList()
            }).ToList()
        };
    }
}
