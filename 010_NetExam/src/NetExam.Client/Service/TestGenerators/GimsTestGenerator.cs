/*
 * Turns the selected user ticket into a one-block GIMS test, keeping the ticket's question order
 * and numbering questions from 1. Bonus questions are delegated to a GimsTicketGenerator built on
 * the same catalogizer, and GetTestName returns a fixed string.
 */
using Catel;
using RalveVex.SharedDTO;
using System.Collections.Generic;
using System.Linq;
using DB.Data;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using SharedNetExam.WCF;
using SharedNetExam;

namespace Dorleria.NetExam.TestGenerator
{
    public class GimsTestGenerator : ITestGenerator
    {
        private readonly IGimsCatalogizer _gimsCatalogizer;

        public GimsTestGenerator(IGimsCatalogizer gimsCatalogizer)
        {
            _gimsCatalogizer = gimsCatalogizer;
        }

        public IList<TestingBlock> GenerateTest(TestSettingsBase testSettings)
        {
            // Any settings object that is not GimsTestSettings becomes null here, and
            // Argument.IsNotNull rejects that by throwing.
            var settingsViewModel = testSettings as GimsTestSettings;

            Argument.IsNotNull(() => settingsViewModel);

            if (settingsViewModel is null) return null;

            var testingBlocks = new List<TestingBlock>();

            // SelectedUserTicket must be set, because a null ticket fails on the first property
            // read below.
            var userTicket = settingsViewModel.SelectedUserTicket;

            // The Select lambda captures and increments this counter, and ToList enumerates once
            // in order, so ids [a, b, c] get the numbers and names 1, 2 and 3.
            int questionIndex = 0;
            // BlockNum is 0 and BlockType is Custom because the whole ticket forms one block;
            // UserTicketId links the block back to its source ticket.
            testingBlocks.Add(new TestingBlock
            {
                Name = userTicket.Name,
                BlockNum = 0,
                UserTicketId = userTicket.Id,
                BlockType = EBlockType.Custom,
                QuestionList = userTicket.QuestionIdList.Select(question =>
                                {
                                    questionIndex++;
                                    return new QuestionDescriptor
                                    {
                                        QuestionId = question,
                                        Name = questionIndex.ToString(),
                                        QuestionNumber = questionIndex
                                    };
                                }).ToList()
            });

            return testingBlocks;
        }

        // Дополнительные вопросы подбираются одинаково для всех тестов ГИМС
        public TestingBlock GenerateBonusTicket(IList<QuestionContract> questionList, int blockNum) =>
            new GimsTicketGenerator(_gimsCatalogizer).GenerateBonusTicket(questionList, blockNum);

        public string GetTestName(TestSettingsBase testSettings)
        {
            return "GimsTestGenerator.GetTestName";
        }
    }
}
