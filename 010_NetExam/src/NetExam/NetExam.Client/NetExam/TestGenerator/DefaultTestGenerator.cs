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
        private readonly ITicketService _ticketService;
        private readonly IQuestionService _questionService;
        private readonly DefaultTicketGenerator _ticketGenerator;

        public DefaultTestGenerator(ITicketService ticketService, IQuestionService questionService, IOfficialDbService officialDbService)
        {
            _ticketService = ticketService;
            _questionService = questionService;
            _ticketGenerator = new DefaultTicketGenerator(ticketService, officialDbService);
        }

        // Мои тесты: по блоку на каждый тест инструктора
        public IList<TestingBlock> GenerateTest(TestSettingsBase testSettings) =>
            _ticketService.GetUserTickets()
                .Select((ticket, i) => new TestingBlock
                {
                    Name = ticket.Name,
                    BlockNum = i,
                    UserTicketId = ticket.Id,
                    BlockType = EBlockType.Custom,
                    QuestionList = DefaultTicketGenerator.Describe(_questionService.GetQuestionsByTicketId(ticket.Id))
                })
                .ToList();

        public string GetTestName(TestSettingsBase testSettings) => testSettings.SelectedTestingType?.Name;

        public TestingBlock GenerateBonusTicket(IList<QuestionContract> questionList, int blockNum) =>
            _ticketGenerator.GenerateBonusTicket(questionList, blockNum);
    }
}
