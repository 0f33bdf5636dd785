/*
 * Exports one student's archived exam result either to an Excel workbook or to an RTF document
 * that is then opened with the shell. Both paths start from the same label/value summary built by
 * PrepareData and then list every testing block's questions with their answers, colored green for
 * correct and red for incorrect. The RTF path splits each block into tables of 35 questions
 * through the GetSomeElements paging extension. The Excel path wraps onto new rows every 50
 * questions. IsExporting is raised for the duration of either export.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dorleria.NetExam.TestGenerator;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.RtfRendering;
using Dorleria.NetExam.DB.Entities;
using NLog;
using ReportGenerator;
using SharedNetExam;
using SharedNetExam.Legacy;
using DB.Data;

namespace Dorleria.NetExam.Service
{
    public static class ExtensionEnumerablePages
    {
        /// <summary>
        /// Splits a sequence into consecutive pages of pageSize items with Take and Skip. For
        /// example, 70 items with a page size of 35 give two pages, and an empty sequence gives
        /// none.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GetSomeElements<T>(this IEnumerable<T> enumerable, int pageSize)
        {
            while (enumerable.Any())
            {
                yield return enumerable.Take(pageSize);

                enumerable = enumerable.Skip(pageSize);
            }
        }
    }
}

namespace Dorleria.NetExam.Service
{
    public class GimsReportExporter : IReportExporter
    {
        /// <summary>
        /// These names must match the styles that GenerateExcel registers on the builder before any
        /// cell refers to them.
        /// </summary>
        public class StyleName
        {
            public const string Bold = "Bold";
            public const string CorrectAnswer = "CorrectAnswer";
            public const string IncorrectAnswer = "IncorrectAnswer";
        }

        /// <summary>
        /// Gives the heading prefix for a testing block from its type; Bonus blocks get no prefix.
        /// It is only looked up when BlockType has a value.
        /// </summary>
        private readonly Dictionary<EBlockType?, string> m_blockTypeToTitleMap = new Dictionary<EBlockType?, string>
        {
            { EBlockType.ShipType, "Тип судна: " }, { EBlockType.ShipRegion, "Район плавания: " },
            { EBlockType.Bonus, string.Empty }, { EBlockType.Custom, "Пользовательский тест: " }
        };

        private readonly IExamService m_examService;
        private readonly IGimsCatalogizer m_gimsCatalogizer;
        private readonly IGroupService m_groupService;

        private readonly ITestTypeService m_testTypeService;
        private readonly Dorleria.Toolkit.Localization.ILocalizationService m_localizationService;

        /// <summary>
        /// Caps the Excel merge width of the summary and heading rows, and is also the number of
        /// questions after which the Excel answer grid starts a new pair of rows.
        /// </summary>
        private const int MaxQuestionInRow = 50;
        /// <summary>
        /// Lower bound for that merge width, so that rows for short tests are still at least 20
        /// columns wide.
        /// </summary>
        private const int MinQuestionInRow = 20;

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();


        public GimsReportExporter(IExamService examService,
            IGimsCatalogizer gimsCatalogizer,
            IGroupService groupService,
            ITestTypeService testTypeService,
            Dorleria.Toolkit.Localization.ILocalizationService localizationService)
        {
            m_examService = examService;
            m_gimsCatalogizer = gimsCatalogizer;
            m_groupService = groupService;
            m_testTypeService = testTypeService;
            m_localizationService = localizationService;
        }


        /// <summary>
        /// True only while one of the exports runs; each export resets it in its finally block,
        /// also when it fails.
        /// </summary>
        public bool IsExporting { get; set; }

        /// <summary>
        /// Starts a new Excel instance through COM interop and fills a new workbook with the
        /// report. It then makes Excel visible, so the user gets the workbook unsaved.
        /// </summary>
        public void ExportToExcel(ExamArchiveEntry examArchive, Student curStudent,
            IList<TestingBlock> testingBlocks)
        {
            try
            {
                IsExporting = true;
                Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
                IList<Microsoft.Office.Interop.Excel.Worksheet> temporarySheets = new List<Microsoft.Office.Interop.Excel.Worksheet>();

                var builder = new ReportBuilder { IsAutoSaveReport = false };

                GenerateExcel(builder, examArchive, curStudent, testingBlocks);
                builder.Build(excelApp.Workbooks.Add(Type.Missing), ref temporarySheets);

                excelApp.Visible = true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // The error is logged and then rethrown unchanged, so the caller still sees the
                // original exception.
                throw;
            }
            finally
            {
                IsExporting = false;
            }
        }

        /// <summary>
        /// Builds the report as a MigraDoc document and renders it to a uniquely named .rtf file in
        /// the temp folder. The file is then opened with the application that the shell associates
        /// with .rtf.
        /// </summary>
        public void ExportToWordpad(ExamArchiveEntry examArchive, Student curStudent,
            IList<TestingBlock> testingBlocks)
        {
            try
            {
                IsExporting = true;
                var keyValuePairs = PrepareData(examArchive, curStudent, testingBlocks);
                var document = new Document();

                GenerateWordpad(testingBlocks, document, keyValuePairs);

                var exam = m_examService.GetExamById(examArchive.ExamId);
                // The name combines the localized report word, the student's name, the exam's
                // Metodik value and the exam's short date and time in the current culture.
                var tempName = m_localizationService.GetValueOrDefault("StudentContainer.Report", "Отчёт") + "_" + curStudent.Name + "_" +
                               exam.Metodik + "_" + exam.Dt.ToShortDateString() + "_" + exam.Dt.ToShortTimeString();
                // Spaces and characters that Windows forbids in file names are replaced with
                // underscores. This matters because the culture-dependent date and time strings
                // can contain characters such as '/' and ':'.
                tempName = tempName.Trim().Replace(' ', '_').Replace('\\', '_').Replace('/', '_').Replace(':', '_').Replace('*', '_').Replace('\\', '_').Replace('?', '_').Replace('"', '_').Replace('<', '_').Replace('>', '_').Replace('|', '_');

                string temppath;
                int i = 1;
                do
                {
                    // i++ returns the old value, so the loop tries name(1).rtf, then name(2).rtf
                    // and so on, keeping the first path that doesn't exist yet.
                    temppath = Path.GetTempPath() + tempName + "(" + i++ + ").rtf";
                }
                while (File.Exists(temppath));

                new RtfDocumentRenderer().Render(document, new FileStream(temppath, FileMode.OpenOrCreate), "");
                // UseShellExecute is what lets a document path, rather than an executable, be
                // started here.
                new Process
                {
                    StartInfo =
                    {
                        FileName = temppath, 
                        UseShellExecute = true
                    }
                }.Start();
            }
            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
            finally
            {
                IsExporting = false;
            }
        }

        /// <summary>
        /// Lays out an A4 portrait page with 55-point margins. It holds one two-column table of the
        /// summary pairs, then for each testing block a heading and tables of at most 35 questions,
        /// each with a "Question" row and an "Answer" row.
        /// </summary>
        private void GenerateWordpad(IEnumerable<TestingBlock> testingBlocks,
            Document document, List<KeyValuePair<string, string>> keyValuePairs)
        {
            document.DefaultPageSetup.PageFormat = PageFormat.A4;
            document.DefaultPageSetup.Orientation = MigraDocCore.DocumentObjectModel.Orientation.Portrait;
            document.DefaultPageSetup.TopMargin = 55;
            document.DefaultPageSetup.BottomMargin = 55;
            document.DefaultPageSetup.LeftMargin = 55;
            document.DefaultPageSetup.RightMargin = 55;

            var section = document.AddSection();
            // The section gets its own copy of the page setup, and InitTable reads the section's
            // page setup to work out the usable table width.
            section.PageSetup = document.DefaultPageSetup.Clone();

            Color colorCorretnAnswer = new Color(System.Drawing.Color.Green.R, System.Drawing.Color.Green.G, System.Drawing.Color.Green.B);
            Color colorError = new Color(System.Drawing.Color.Red.R, System.Drawing.Color.Red.G, System.Drawing.Color.Red.B);

            var table = section.AddTable();

            InitTable(table, keyValuePairs.Count, 2);

            int row = 0;

            foreach (var pair in keyValuePairs)
            {
                table[row, 0].AddParagraph(pair.Key ?? string.Empty);
                table[row,1].AddParagraph(pair.Value ?? string.Empty);

                row++;
            }

            foreach (var testingBlock in testingBlocks)
            {
                var headName = testingBlock.BlockType.HasValue ? m_blockTypeToTitleMap[testingBlock.BlockType] : string.Empty;

                section.AddParagraph();

                section.AddParagraph(headName + testingBlock.Name);

                // Paging at 35 questions keeps each table's columns narrow enough to fit on the
                // page width.
                foreach (var partList in testingBlock.QuestionList.GetSomeElements(35))
                {
                    table = section.AddTable();

                    var questionList = partList.ToList();

                    // Starts from count + 1 zeros and sets the label column to 12 percent; the
                    // loop below shares the remaining 88 percent equally. With 35 questions each
                    // question column gets about 2.51 percent, and with 10 questions 8.8 percent.
                    var percentColumnWidth = new List<double>(new double[questionList.Count + 1]){[0] = 12.0};

                    for (int i = 1; i < percentColumnWidth.Count; i++)
                    {
                        percentColumnWidth[i] = (100.0 - percentColumnWidth[0]) / (percentColumnWidth.Count - 1);
                    }

                    // Two rows (question names and answers) and one label column plus one column
                    // per question on this page.
                    InitTable(table, 2, questionList.Count + 1, percentColumnWidth);

                    table[0, 0].AddParagraph().AddFormattedText("Вопрос").Bold = true;
                    table[1, 0].AddParagraph().AddFormattedText("Ответ").Bold = true;

                    for (int i = 1; i <= questionList.Count; i++)
                    {
                        var paragraph = table[0, i].AddParagraph();
                        paragraph.Format.Alignment = ParagraphAlignment.Center;
                        paragraph.AddFormattedText((questionList[i - 1].Name)).Bold = true;

                        paragraph = table[1, i].AddParagraph();
                        paragraph.Format.Alignment = ParagraphAlignment.Center;
                        // A question without an AnswerNumber shows an empty cell, but it is still
                        // colored by IsAnswerCorrect.
                        var textAnswer = questionList[i - 1].AnswerNumber?.ToString() ?? "";
                        var text = paragraph.AddFormattedText(textAnswer);
                        text.Bold = true;
                        text.Font.Color = questionList[i - 1].IsAnswerCorrect ? colorCorretnAnswer : colorError;
                    }
                }

                section.AddParagraph();
            }
        }

        /// <summary>
        /// Fills one sheet, named after the student, with the summary pairs, an empty range, and
        /// then for each block a bold heading, a "Question" row and an "Answer" row. Question cells
        /// start at column offset 2, after the merged labels.
        /// </summary>
        private void GenerateExcel(ReportBuilder builder, ExamArchiveEntry examArchive, Student curStudent,
            IList<TestingBlock> testingBlocks)
        {
            var sheetBuilder = builder.AddSheet(curStudent.Name, 0);
            
            builder.AddStyle("Bold").SetBold(true);
            builder.AddStyle("CorrectAnswer")
                .SetBold(true)
                .SetInteriorColor(System.Drawing.Color.Green);
            builder.AddStyle("IncorrectAnswer")
                .SetBold(true)
                .SetInteriorColor(System.Drawing.Color.Red);

            var keyValuePairs = PrepareData(examArchive, curStudent, testingBlocks);
            // At least 3, even if every block is shorter. Max throws on an empty testingBlocks
            // list, so at least one block is required.
            var maxCountQuestion =
                Math.Max(testingBlocks.Max(m => m.QuestionList.Count), 3);

            foreach (var keyValuePair in keyValuePairs)
            {
                var rangeBuilder = sheetBuilder.AddRangeDown(0, 0);

                rangeBuilder.AddSubRange(0, 0, 1, 2).AddMerge();

                rangeBuilder.AddSubRange(0, 0)
                    .SetValue(keyValuePair.Key);
                rangeBuilder.AddSubRange(0, 2)
                    .SetValue(keyValuePair.Value);
                // Merge width is the question count clamped to the range 20 to 50. For example, a
                // longest block of 8 questions gives 20, 35 gives 35, and 70 gives 50.
                rangeBuilder
                    .AddSubRange(0, 2, 1, Math.Min(Math.Max(maxCountQuestion, MinQuestionInRow), MaxQuestionInRow)).AddMerge();
            }

            sheetBuilder.AddRangeDown(0, 0);

            foreach (var testingBlock in testingBlocks)
            {
                var headName = testingBlock.BlockType.HasValue ? m_blockTypeToTitleMap[testingBlock.BlockType] : string.Empty;
                sheetBuilder.AddRangeDown(1, 0)
                    .SetValue(headName + testingBlock.Name)
                    .SetStyleName(StyleName.Bold)
                    .AddSubRange(0, 0, 1, Math.Min(Math.Max(maxCountQuestion, MinQuestionInRow), MaxQuestionInRow) + 2).AddMerge();

                var rangeBuilderQuestion = sheetBuilder.AddRangeDown(0, 0)
                    .SetValue("Вопрос")
                    .SetStyleName(StyleName.Bold)
                    .AddBorderLeft();


                rangeBuilderQuestion.AddSubRange(0, 0, 1, 2).BorderAround().AddMerge();

                var rangeBuilderAnswer = sheetBuilder.AddRangeDown(0, 0).SetValue("Ответ")
                    .SetStyleName(StyleName.Bold);

                rangeBuilderAnswer.AddSubRange(0, 0, 1, 2).BorderAround().AddMerge();


                // j is the column offset of the next question cell, and i counts the questions of
                // this block.
                int j = 2;
                int i = 0;
                foreach (var questionDescriptor in testingBlock.QuestionList)
                {
                    // Every 50 questions a new question row and a new answer row are started,
                    // again from offset 2 and without labels. For example, 120 questions give rows
                    // of 50, 50 and 20.
                    if (i % MaxQuestionInRow == 0 && i != 0)
                    {
                        rangeBuilderQuestion = sheetBuilder.AddRangeDown(0, 0);
                        rangeBuilderAnswer = sheetBuilder.AddRangeDown(0, 0);
                        j = 2;
                    }

                    rangeBuilderQuestion.AddSubRange(0, j).BorderAround().SetStyleName(StyleName.Bold)
                        .SetValue(questionDescriptor.Name);

                    rangeBuilderAnswer.AddSubRange(0, j).BorderAround()
                        .SetStyleName(questionDescriptor.IsAnswerCorrect
                            ? StyleName.CorrectAnswer
                            : StyleName.IncorrectAnswer)
                        .SetValue((questionDescriptor.AnswerNumber)?.ToString());
                    j++;
                    i++;
                }
            }
        }

        /// <summary>
        /// Loads the exam, the student's group and the test type, and returns the labelled summary
        /// in display order. The test type is found by casting the exam's Metodik to
        /// ETestProcedures, mapping it through TestProcedureUtil's dictionary, and taking the first
        /// listed type with that value. First throws if there is none.
        /// </summary>
        private List<KeyValuePair<string, string>> PrepareData(ExamArchiveEntry examArchive, Student curStudent, IList<TestingBlock> testingBlocks)
        {
            var curExam = m_examService.GetExamById(examArchive.ExamId);
            var group = m_groupService.GetGroupById(curStudent.GroupId);
            var testType = m_testTypeService.GetTypesList().
                First(f => f.Type == TestProcedureUtil.TestProcedureToTestTypeDictionary[(ETestProcedures)curExam.Metodik]);
            var examResult = examArchive.ExamResult ? m_localizationService.GetValueOrDefault("StudenReport.Success", "ЗАЧТЕНО") : m_localizationService.GetValueOrDefault("StudenReport.Fail", "НЕ ЗАЧТЕНО");
            // Elapsed is stored in ticks, and the mm format below prints the minutes part of the
            // resulting TimeSpan.
            var spendedTime = TimeSpan.FromTicks(examArchive.Elapsed);

            var keyValuePairs = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(m_localizationService.GetValueOrDefault("ReportExporter.ReportFio", "ФИО:"), curStudent.Name),
                new KeyValuePair<string, string>(m_localizationService.GetValueOrDefault("ReportExporter.ReportGroup", "Группа:"), group.Name),
                new KeyValuePair<string, string>(m_localizationService.GetValueOrDefault("ReportExporter.ReportDateTime", "Дата обучения:"), curExam.Dt.ToShortDateString()),
                new KeyValuePair<string, string>(m_localizationService.GetValueOrDefault("PrintStudentForm.ReportTestType", "Тип тестирования:"), testType.Name),
                new KeyValuePair<string, string>(m_localizationService.GetValueOrDefault("PrintStudentForm.ReportSpendedTime", "Затраченное время:"), $"{spendedTime:mm} {m_localizationService.GetValueOrDefault("Converters.Min", "мин.")}"),
                new KeyValuePair<string, string>(m_localizationService.GetValueOrDefault("PrintStudentForm.ReportResult", "Результат:"), examResult)
            };

            return keyValuePairs;
        }

        /// <summary>
        /// Sets the table's text format, gives every column an equal share of the page width
        /// between the margins, and adds the requested columns and rows. It then overrides the
        /// width of each column for which a percentage is given.
        /// </summary>
        private static void InitTable(Table t, int rows, int columns, IReadOnlyList<double> percentColumnWidth = null)
        {
            t.Format.Alignment = ParagraphAlignment.Left;
            t.Format.LeftIndent = 1;
            t.Format.RightIndent = 1;
            t.Format.Font.Size = 9;

            double tableWidth = t.Section.PageSetup.PageWidth - t.Section.PageSetup.LeftMargin -
                                t.Section.PageSetup.RightMargin;
            // Setting Columns.Width before AddColumn makes it the default width of the columns
            // added next. For the two-column summary table on A4 with these margins, each column
            // gets about 243 points.
            t.Columns.Width = tableWidth / columns;
            t.Borders.Width = 1;

            for (int i = columns; i > 0; i--)
            {
                t.AddColumn();
            }

            for (int i = rows; i > 0; i--)
            {
                t.AddRow();
            }

            for (int i = 0; i < columns; i++)
            {
                // Without percentages the equal widths stay. A list shorter than the number of
                // columns changes only the leading columns.
                if (percentColumnWidth != null && i < percentColumnWidth.Count)
                {
                    t.Columns[i].Width = tableWidth * percentColumnWidth[i] / 100.0;
                }
            }
        }
    }
}
