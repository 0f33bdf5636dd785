/*
 * Builds a test with one block per question category from the official database, leaving out
 * categories with no questions. Block numbers come from each category's position before that
 * filtering, so they can have gaps: if category 1 of 0..2 is empty, the blocks are numbered 0 and
 * 2. Bonus tickets are handed to an internal ticket generator that shares the same database
 * service.
 */
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using SharedNetExam;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.TestGenerator
{
    public class DefaultThemeGenerator : ITestGenerator
    {
        private readonly IOfficialDbService _officialDbService;
        private readonly DefaultTicketGenerator _ticketGenerator;

        public DefaultThemeGenerator(IOfficialDbService officialDbService, ITicketService ticketService)
        {
            _officialDbService = officialDbService;
            // The ticket generator is built here rather than injected, so it uses the same
            // database service.
            _ticketGenerator = new DefaultTicketGenerator(ticketService, officialDbService);
        }

        // Тесты по темам: по блоку на каждую тему официального содержания
        public IList<TestingBlock> GenerateTest(TestSettingsBase testSettings) =>
            _officialDbService.GetQuestionCategories()
                .Select((theme, i) => new TestingBlock
                {
                    Name = theme.Name,
                    BlockNum = i,
                    ThemeId = theme.Id,
                    QuestionList = DefaultTicketGenerator.Describe(_officialDbService.GetQuestionsByQuestionCategoryId(theme.Id))
                })
                .Where(b => b.QuestionList.Any())
                .ToList();

        /// <summary>
        /// Yields null when no testing type is selected, but testSettings itself must not be null.
        /// </summary>
        public string GetTestName(TestSettingsBase testSettings) => testSettings.SelectedTestingType?.Name;

        public TestingBlock GenerateBonusTicket(IList<QuestionContract> questionList, int blockNum) =>
            _ticketGenerator.GenerateBonusTicket(questionList, blockNum);
    }
}
