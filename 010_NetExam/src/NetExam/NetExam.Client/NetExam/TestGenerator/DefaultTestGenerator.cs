/*
 * Builds a test from the tickets held in UserTicketControlModel, one Custom block per ticket in
 * collection order. Block numbers start at 0, and question numbers restart at 1 in each block.
 * Bonus blocks come from an internal DefaultTicketGenerator that works on the official database.
 */
using System.Collections.Generic;
using System.Linq;
using DB.Data;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using SharedNetExam;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.TestGenerator
{
    public class DefaultTestGenerator : ITestGenerator
    {
        private readonly UserTicketControlModel _userTicketControlModel;
        private readonly DefaultTicketGenerator _ticketGenerator;

        public DefaultTestGenerator(UserTicketControlModel userTicketControlModel, ITicketService ticketService, IOfficialDbService officialDbService)
        {
            _userTicketControlModel = userTicketControlModel;
            // Created here from the injected services, so bonus blocks follow
            // DefaultTicketGenerator's rules for picking from other official tickets.
            _ticketGenerator = new DefaultTicketGenerator(ticketService, officialDbService);
        }

        // Мои тесты: по блоку на каждый тест инструктора из списка «Мои тесты»
        public IList<TestingBlock> GenerateTest(TestSettingsBase testSettings) =>
            _userTicketControlModel.UserTicketCollection
                .Select((ticket, i) => new TestingBlock
                {
                    Name = ticket.Name,
                    BlockNum = i,
                    UserTicketId = ticket.Id,
                    BlockType = EBlockType.Custom,
                    QuestionList = ticket.QuestionIdList.Select((id, n) => new QuestionDescriptor { QuestionId = id, QuestionNumber = n + 1, Name = (n + 1).ToString() }).ToList()
                })
                .ToList();

        /// <summary>
        /// Returns null when no testing type is selected.
        /// </summary>
        public string GetTestName(TestSettingsBase testSettings) => testSettings.SelectedTestingType?.Name;

        /// <summary>
        /// blockNum passes through unchanged and becomes the bonus block's number.
        /// </summary>
        public TestingBlock GenerateBonusTicket(IList<QuestionContract> questionList, int blockNum) =>
            _ticketGenerator.GenerateBonusTicket(questionList, blockNum);
    }
}
