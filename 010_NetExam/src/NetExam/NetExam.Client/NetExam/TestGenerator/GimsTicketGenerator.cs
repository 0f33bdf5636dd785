/*
 * Builds GIMS ticket tests from the selected ship-type and region subsections, one block per
 * subsection, filled with a quota of random questions from that subsection's themes. Each question
 * is labelled by its position in the catalog tree: theme pack within the subsection, theme within
 * the pack, and question within the theme. GenerateBonusTicket uses the same labels for one bonus
 * block. That block holds three random questions from the subsection of each wrongly answered
 * question, and the other GIMS generators delegate their bonus blocks here.
 */
using Catel;
using DB.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using RalveVex.SharedDTO;
using SharedNetExam.WCF;
using SharedNetExam;
using Dorleria.Toolkit.Extensions;

namespace Dorleria.NetExam.TestGenerator
{
    public class GimsTicketGenerator : ITestGenerator
    {
        private readonly IGimsCatalogizer _gimsCatalogizer;

        public GimsTicketGenerator(IGimsCatalogizer gimsCatalogizer)
        {
            _gimsCatalogizer = gimsCatalogizer;
        }

        public IList<TestingBlock> GenerateTest(TestSettingsBase testSettings)
        {
            var settingsViewModel = testSettings as GimsTestSettings;

            Argument.IsNotNull(() => settingsViewModel);

            if (settingsViewModel is null) return null;

            // Both selection counts are passed to GimsCalculator for every block, so each block's
            // quota depends on the whole selection, not only on its own subsection.
            int shipTypesNumber = settingsViewModel.SelectedShipTypes.Count();
            int shipRegionsNumber = settingsViewModel.SelectedShipRegions.Count();

            var testingBlocks = new List<TestingBlock>();

            var allSubgroups = new List<Group>(settingsViewModel.SelectedShipTypes);
            allSubgroups.AddRange(settingsViewModel.SelectedShipRegions);

            // Shuffle, from the toolkit extensions, is called on the combined list, and BlockNum
            // below is each group's index in this list.
            allSubgroups.Shuffle();

            // Counts how many blocks have been raised from a quota of 7 to 8; at most two are
            // raised.
            var bonusNumberQuestion = 0;
            foreach (var subsectionGroup in allSubgroups)
            {
                // Null or empty-Id groups are skipped but keep their index, so BlockNum values can
                // have gaps.
                if (subsectionGroup is null || subsectionGroup.Id == Guid.Empty) continue;

                List<QuestionDescriptor> questions = new List<QuestionDescriptor>();
                
                IEnumerable<Group> subsectionThemePacks = _gimsCatalogizer.GetThemePacks(subsectionGroup.StableId);
                var themes = _gimsCatalogizer.GetThemes(subsectionGroup.StableId).ToList();

                var questionsCatalog = _gimsCatalogizer.GetQuestionsByThemeIdList(themes
                                    .Select(t => t.StableId).ToList());

                // The flag is true when the subsection's section name contains "Тип судна". A null
                // quota becomes 0, which gives an empty block.
                var questionCategoryLimit = GimsCalculator.GetQuestionNumberInCategory(
                    shipTypesNumber, shipRegionsNumber,
                    _gimsCatalogizer.GetSectionBySubsectionId(subsectionGroup.StableId).Name.Contains("Тип судна")) ?? 0;

                // Three blocks with a quota of 7, in turn, end up with 8, 8 and 7 questions.
                if (questionCategoryLimit == 7 && bonusNumberQuestion < 2)
                {
                    questionCategoryLimit++;
                    ++bonusNumberQuestion;
                }

                // GetRange needs the subsection to hold at least quota questions and throws
                // ArgumentException when it holds fewer. The Select is deferred and runs when
                // AddRange copies it.
                var allGeneratedQuestions = questionsCatalog.Shuffle().ToList().GetRange(0, questionCategoryLimit)
                    .Select(q =>
                    {
                        // Определяем тему, вопрос которой проверяем
                        var questionTheme = themes.First(t => t.QuestionList.Contains(q.StableId));
                        // Определяем группу по которой вытаскиваем номер темы
                        var themePack = subsectionThemePacks.First(pack => pack.ChildLeafGroups.Contains(questionTheme.StableId));
                        // Получаем номер пачки тем
                        var themePackNumber = themePack.ChildLeafGroups.IndexOf(questionTheme.StableId) + 1;
                        // Получаем номер группы
                        var groupNumber = subsectionGroup.ChildGroups.IndexOf(themePack.StableId) + 1;
                        // Получаем номер вопроса в пакте тем
                        int questionNumber = questionTheme.QuestionList.IndexOf(q.StableId) + 1;
                        // The fifth question of the second theme in the third theme pack gets the
                        // name "T3.2. В5", since each number is a 1-based IndexOf result. First
                        // throws if no theme or pack holds the question.
                        return new QuestionDescriptor
                        {
                            QuestionId = q.StableId,
                            Name = String.Format("T{0}.{1}. В{2}", groupNumber, themePackNumber, questionNumber)
                        };
                    });

                questions.AddRange(allGeneratedQuestions);

                // The descriptors carry no QuestionNumber yet, so positions 1 to n are assigned
                // here.
                for (int i = 0; i < questions.Count; i++)
                {
                    questions[i].QuestionNumber = i + 1;
                }

                // BlockType is Type only when the section name equals "Тип судна". A null
                // subsection name becomes an empty block name.
                testingBlocks.Add(new TestingBlock
                {
                    Name = subsectionGroup.Name ?? "",
                    BlockType = _gimsCatalogizer.GetSectionBySubsectionId(subsectionGroup.StableId).Name == "Тип судна" ? EBlockType.Type : EBlockType.Region,
                    BlockNum = allSubgroups.IndexOf(subsectionGroup),
                    SubsectionId = subsectionGroup.StableId,
                    QuestionList = questions,
                });
            }

            return testingBlocks;
        }

        public TestingBlock GenerateBonusTicket(IList<QuestionContract> questionList, int blockNum)
        {
            // Генерация блока бонусных вопросов
            var subsections = _gimsCatalogizer
                .GetSections()
                .SelectMany(g => _gimsCatalogizer.GetSubsections(g.StableId))
                .ToList();

            // Themes of every subsection of every section are loaded once, so any wrong answer can
            // be traced back to its theme.
            var themes = _gimsCatalogizer.GetThemes(subsections.Select(g => g.StableId)).ToList();
            var questions = new List<QuestionDescriptor>();

            // Find returns null when no loaded theme holds the question, and the next line then
            // fails, so every entry in questionList must belong to a catalogued theme.
            foreach (var searchQuestion in questionList)
            {

                // Определяем тему, вопрос которой проверяем
                var theme = themes.Find(t => t.QuestionList.Contains(searchQuestion.ID));
                // Определяем группу по которой вытаскиваем номер темы
                var questionSubsection = _gimsCatalogizer.GetSubsectionByThemeId(theme.StableId);
                // Packs and themes are read for each wrong answer, so labels follow the same tree
                // positions as in GenerateTest.
                var subsectionThemePacks = _gimsCatalogizer.GetThemePacks(questionSubsection.StableId);

                var subsectionThemes = _gimsCatalogizer.GetThemes(questionSubsection.StableId);

                // Draws three random questions from the themes of the wrong answer's subsection;
                // GetRange throws if that pool holds fewer than three.
                questions.AddRange(_gimsCatalogizer.GetQuestionsByThemeIdList(subsectionThemes
                                                .Select(t => t.StableId)
                                                .Where(id => id != searchQuestion.ID)
                                                .ToList())
                                   .Shuffle().ToList().GetRange(0, 3)
                                   .Select(q =>
                                   {
                                       // Определяем тему, вопрос которой проверяем
                                       var bonusQuestionTheme = themes.First(t => t.QuestionList.Contains(q.StableId));
                                       // Определяем группу по которой вытаскиваем номер темы
                                       var themePack = subsectionThemePacks.First(pack => pack.ChildLeafGroups.Contains(bonusQuestionTheme.StableId));
                                       var themePackNumber = themePack.ChildLeafGroups.IndexOf(bonusQuestionTheme.StableId) + 1;
                                       var subsectionNumber = questionSubsection.ChildGroups.IndexOf(themePack.StableId) + 1;
                                       int questionNumber = bonusQuestionTheme.QuestionList.IndexOf(q.StableId) + 1;
                                       return new QuestionDescriptor
                                       {
                                           QuestionId = q.StableId,
                                           Name = String.Format("T{0}.{1}. В{2}", subsectionNumber, themePackNumber, questionNumber)
                                       };
                                   }));
            }

            // Numbers run across the whole bonus block, so two wrong answers give six questions
            // numbered 1 to 6.
            for (int i = 0; i < questions.Count; i++)
            {
                questions[i].QuestionNumber = i + 1;
            }

            // SubsectionId is Guid.Empty because the block can mix questions from several
            // subsections.
            return new TestingBlock
            {
                Name = "Дополнительные вопросы",
                BlockNum = blockNum,
                BlockType = EBlockType.Bonus,
                SubsectionId = Guid.Empty,
                QuestionList = questions
            };
        }

        public string GetTestName(TestSettingsBase testSettings)
        {
            return "GimsTicketGenerator.GetTestName";
        }

    }

}
