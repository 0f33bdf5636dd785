/*
 * Builds a GIMS test from at most two chosen themes, SelectedShipTypeTest and
 * SelectedShipRegionTest, and turns each theme into a block of its questions. The catalogizer
 * resolves each theme's subsection and section, which name the block and set its type. It also
 * supplies the question records. Bonus blocks are delegated to GimsTicketGenerator.
 */
using Catel;
using RalveVex.SharedDTO;
using SharedNetExam.WCF;
using System;
using System.Collections.Generic;
using System.Linq;
using DB.Data;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using SharedNetExam;

namespace Dorleria.NetExam.TestGenerator
{
    public class GimsThemeGenerator : ITestGenerator
    {
        private readonly IGimsCatalogizer _gimsCatalogizer;

        public GimsThemeGenerator(IGimsCatalogizer gimsCatalogizer)
        {
            _gimsCatalogizer = gimsCatalogizer;
        }

        public IList<TestingBlock> GenerateTest(TestSettingsBase testSettings)
        {
            // Non-GimsTestSettings input becomes null and is rejected by Argument.IsNotNull with
            // an exception.
            var settingsViewModel = testSettings as GimsTestSettings;

            Argument.IsNotNull(() => settingsViewModel);

            if (settingsViewModel is null) return null;

            var testingBlocks = new List<TestingBlock>();
            // This order fixes BlockNum: the ship-type theme has index 0 and the region theme has
            // index 1.
            var themes = new List<LeafGroup>()
                {
                    settingsViewModel.SelectedShipTypeTest,
                    settingsViewModel.SelectedShipRegionTest
                };

            foreach (var theme in themes)
            {
                // An unselected theme (null or empty Id) produces no block, but the other theme
                // keeps its index, so a region-only test has a single block with BlockNum 1.
                if (theme is null || theme.Id == Guid.Empty) continue;

                Group subsectionGroup = _gimsCatalogizer.GetSubsectionByThemeId(theme.StableId);
                var subsectionName = subsectionGroup.Name;
                var questionsList = _gimsCatalogizer.GetQuestionsByIdList(theme.QuestionList).ToList();

                // The block type is Type only when the subsection's section is named exactly "Тип
                // судна", and Region otherwise. Questions are numbered by their 1-based position
                // in the list the catalog returns, so the third one gets number and name 3.
                testingBlocks.Add(new TestingBlock
                {
                    Name = subsectionName + ". " + theme.Name,
                    BlockNum = themes.IndexOf(theme),
                    BlockType = _gimsCatalogizer.GetSectionBySubsectionId(subsectionGroup.StableId).Name == "Тип судна"
                                 ? EBlockType.Type
                                 : EBlockType.Region,
                    SubsectionId = subsectionGroup.StableId,
                    ThemeId = theme.StableId,
                    QuestionList = questionsList.Select(question => new QuestionDescriptor
                    {
                        QuestionId = question.StableId,
                        Name = (questionsList.IndexOf(question) + 1).ToString(),
                        QuestionNumber = questionsList.IndexOf(question) + 1
                    }).ToList()
                });
            }

            return testingBlocks;
        }

        // Дополнительные вопросы подбираются одинаково для всех тестов ГИМС
        public TestingBlock GenerateBonusTicket(IList<QuestionContract> questionList, int blockNum) =>
            new GimsTicketGenerator(_gimsCatalogizer).GenerateBonusTicket(questionList, blockNum);

        public string GetTestName(TestSettingsBase testSettings)
        {
            return "GimsThemeGenerator.GetTestName";
        }
    }
}
