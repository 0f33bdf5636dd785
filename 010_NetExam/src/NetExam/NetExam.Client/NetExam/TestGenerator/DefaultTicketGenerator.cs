/*
 * Produces tests and bonus blocks from the official question database. GenerateTest picks one
 * random official ticket and returns its questions as a single block. GenerateBonusTicket adds up
 * to five same-category questions from other tickets for each wrongly answered question. Both
 * paths number their questions from 1 through Describe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB.Data;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.DB.Entities;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.TestGenerator
{
    /// <summary>
    /// Генератор, который использует схему, на основе которой формируются твикеты.
    /// Логика определяется при помощи контрола.
    /// </summary>
    public class DefaultTicketGenerator : ITestGenerator
    {
        /// <summary>
        /// Модель управления тестированием
        /// </summary>
        private readonly TestControlModel _testControlModel;

        /// <summary>
        /// Сервис билетов для взаимодействия с базой билетов.
        /// </summary>
        private readonly ITicketService _ticketService;

        private readonly IOfficialDbService _officialDbService;

        /// <summary>
        /// A single Random is shared by all instances and is used both to choose the ticket and to
        /// shuffle bonus candidates.
        /// </summary>
        private static readonly Random Random = new Random();

        // Дополнительных вопросов на каждую ошибку
        private const int BONUS_QUESTIONS_PER_ERROR = 5;

        public DefaultTicketGenerator(ITicketService ticketService, IOfficialDbService officialDbService)
        {
            _ticketService = ticketService;
            _officialDbService = officialDbService;
        }

        // Билет: вопросы случайного официального билета, одним блоком; подраздел - комплект билета
        public IList<TestingBlock> GenerateTest(TestSettingsBase testSettings)
        {
            var tickets = _officialDbService.GetTickets().ToList();
            // Random.Next(Count) gives an index from 0 to Count-1; with no tickets the index is 0
            // and the list lookup throws.
            var ticket = tickets[Random.Next(tickets.Count)];
            return new List<TestingBlock>
            {
                new TestingBlock
                {
                    // The ticket's CategoryId is stored as the block's SubsectionId, and questions
                    // are sorted by OriginalNum before they are numbered.
                    Name = ticket.Name,
                    BlockNum = 0,
                    SubsectionId = ticket.CategoryId,
                    QuestionList = Describe(_officialDbService.GetQuestionsByTicketId(ticket.Id).OrderBy(q => q.OriginalNum))
                }
            };
        }

        public string GetTestName(TestSettingsBase testSettings) => testSettings.SelectedTestingType?.Name;

        // Блок дополнительных вопросов: на каждый вопрос с ошибкой - вопросы той же темы из других билетов
        public TestingBlock GenerateBonusTicket(IList<QuestionContract> questionList, int blockNum)
        {
            // Seeds the exclusion set with every question of each ticket that holds a wrong
            // answer, so bonus questions never come from those tickets.
            var used = new HashSet<Guid>(questionList.SelectMany(q => _officialDbService.GetQuestionsByTicketId(_officialDbService.GetTicketByQuestionId(q.ID).Id)).Select(q => q.Id));
            var questions = new List<Question>();
            foreach (var question in questionList)
            {
                var theme = _officialDbService.GetQuestionCategoryByQuestionId(question.ID);
                // Without a category, the pool is every question of every ticket. Random sort keys
                // shuffle the pool, then Take keeps five, or fewer if the pool runs short.
                var candidates = (theme == null ? _officialDbService.GetTickets().SelectMany(t => _officialDbService.GetQuestionsByTicketId(t.Id))
                                                : _officialDbService.GetQuestionsByQuestionCategoryId(theme.Id))
                    .Where(q => !used.Contains(q.Id)).OrderBy(q => Random.Next()).Take(BONUS_QUESTIONS_PER_ERROR).ToList();
                // Marking picks as used stops two wrong answers in one category from drawing the
                // same question, so three errors give at most 15 distinct questions.
                candidates.ForEach(q => used.Add(q.Id));
                questions.AddRange(candidates);
            }

            return new TestingBlock
            {
                Name = "Дополнительные вопросы",
                BlockNum = blockNum,
                BlockType = EBlockType.Bonus,
                QuestionList = Describe(questions)
            };
        }

        /// <summary>
        /// Numbers follow the input order from 1, and each name is the same number as text.
        /// </summary>
        internal static IList<QuestionDescriptor> Describe(IEnumerable<Question> questions) =>
            questions.Select((q, i) => new QuestionDescriptor { QuestionId = q.Id, QuestionNumber = i + 1, Name = (i + 1).ToString() }).ToList();

    }
}
