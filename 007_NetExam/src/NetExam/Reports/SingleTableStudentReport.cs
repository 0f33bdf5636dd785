/*
 * Builds a WPF report of one student's answers in one exam, with one section per testing attempt.
 * Answer rows are loaded once, grouped by TestingNum and walked in ascending order. Each section
 * gets header lines (test kind, category, test type, test name, result) and then a grid of
 * question numbers over the chosen answer numbers. The grid wraps into two-row bands according to
 * ParentWidth. Header text also goes into the inherited report table through AddToReportOnly, and
 * clicking an answer cell opens a preview of that question with the student's choices marked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Extensions;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using Microsoft.Practices.Unity;
using NetExam.Controls;
using NetExam.DB;

namespace NetExam.Reports
{
    public class SingleTableStudentReport : StudentReport
    {
        /// <summary>
        /// Layout sizes in WPF device-independent units; the column count and the wrap test both
        /// use them, with 20 more units reserved at the edge.
        /// </summary>
        private const double MIN_COLUMN_WIDTH = 50;
        private const double TEST_RES_MARGIN = 10;
        private const double TEST_RES_COL_WIDTH = 100;

        /// <summary>
        /// Must be set before ExecuteReport, since it decides how many answer columns fit in a
        /// band.
        /// </summary>
        public double ParentWidth { get; set; }

        /// <summary>
        /// These services are only read after the constructor's BuildUp call, and ExecuteReport
        /// depends on them being populated there.
        /// </summary>
        [Dependency]
        public IOfficialTicketsService OfficialTicketsService { get; set; }
        
        [Dependency]
        public IExamQuestionsService ExamQuestionsService { get; set; }

        [Dependency]
        public IExamStudentService ExamStudentService { get; set; }

        [Dependency]
        public IShadowAnswersService ShadowAnswersService { get; set; }
        
        public SingleTableStudentReport()
        {
            this.BuildUp();
        }

        public override Panel ExecuteReport()
        {
            // Cleared on each run, so calling ExecuteReport twice does not duplicate tables.
            ReportTables = new List<ReportTable>();

            var mainStackPanel = new Grid();

            // The query is materialized with the ticket included before grouping, so later code
            // can read the ticket without another query. Each dictionary value is the group of
            // rows for one TestingNum.
            var testingResults = (ExamStudentService.SelectAllFromUserDatabase()
                .Where(es => es.StudentId == Student.Id && es.Exam.Id == Exam.Id).Include(it => it.ExamQuestion.Ticket)).ToArray().GroupBy(g => g.TestingNum).ToDictionary(d => d.Key);

            foreach (var testingNum in testingResults.Keys.OrderBy(t => t).ToList())
            {
                // The ticket and test kind come from the attempt's first row, so every row in one
                // attempt is treated as sharing that ticket.
                var firstExamStudent = testingResults[testingNum].First();
                int testKind = -1;
                var ticket = firstExamStudent.ExamQuestion.Return(x => x.Ticket, null);
                // When the ticket has no TestKind, it is derived: a read-only ticket gives 2, any
                // other gives 1. The value then indexes TestCategoriesTitles.
                if (!ticket.TestKind.HasValue)
                {
                    testKind = ticket.IsReadOnly ? 2 : 1;
                }
                else testKind = ticket.TestKind.GetValueOrDefault();

                var ticketName = ticket.Name;
                var resultTestKind = Database.TestCategoriesTitles[testKind];
                LocalizableString testKindText = LocalizableString.Create("StudentReportCrane.TestKind", "Вид теста: ") + resultTestKind;
                AddStringLine(testKindText, mainStackPanel);
                LocalizableString categoryText = null;

                var testCategory = OfficialTicketsService.GetTicketCategoryByTestTypeId(ticket.TestTypeId);
                
                // The category line is skipped for Training tests, and also when the test type
                // maps to no category.
                if (testCategory != null && testKind != (int)Dorleria.NetExam.Infrastructure.Entities.TestKind.Training)
                {
                    var categoryTextStr = Converters.CategoryToTextConverter.GetCategoryName(testCategory);
                    categoryText = LocalizableString.Create("StudentReportCrane.TestCategory", "Категория: ") + categoryTextStr;
                    AddStringLine(categoryText, mainStackPanel);
                }

                LocalizableString testTypeText = null;
                if (testKind != (int)Dorleria.NetExam.Infrastructure.Entities.TestKind.Training)
                {
                    testTypeText = LocalizableString.Create("StudentReportCrane.TestType", "Тип тестирования: ") +
                                   OfficialTicketsService.GetTestTypeList().First(tt => tt.Id == ticket.TestTypeId).Name;
                    AddStringLine(testTypeText, mainStackPanel);
                }
                
                var testNameText = LocalizableString.Create("StudentReportCrane.Test", "Тест: ") + (ticketName ?? string.Empty);
                AddStringLine(testNameText, mainStackPanel);

                // The result is three-state: null shows the not-graded text in black, true shows
                // green and false shows red.
                var result = Lesson.ExamIsCorrectCrane(ExamStudentService, Exam, Student, testingNum);
                var resultText = string.Format("{0}: {1}",
                    LocalizationService.Instance.GetValueOrDefault("StudentReport.Result", "Результат"),
                    result != null ? (result.GetValueOrDefault() ? LocalizationService.Instance.GetValueOrDefault("StudentReportCrane.Passed", "Сдан") : LocalizationService.Instance.GetValueOrDefault("StudentReportCrane.NotPassed", "Не сдан")) : LocalizationService.Instance.GetValueOrDefault("StudentReportCrane.NotConsidered", "Без оценки"));

                var textBlock = new TextBlock
                {
                    Text = resultText,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Foreground = result != null ? (result.GetValueOrDefault() ? Brushes.Green : Brushes.Red) : Brushes.Black,
                    Margin = new Thickness(TEST_RES_MARGIN, 0, TEST_RES_MARGIN, 0)
                };
                // Each visual line adds an Auto row and places its element in the newest row,
                // giving one stacked column.
                mainStackPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                mainStackPanel.Children.Add(textBlock);
                Grid.SetRow(textBlock, mainStackPanel.RowDefinitions.Count - 1);

                // r counts only the lines actually written, so optional lines leave no gaps. For a
                // Training test the rows are 0 kind, 1 test name and 2 result.
                int r = 0;
                AddToReportOnly(r++, 0, testKindText.ToString(LocalizationService.Instance));
                if (categoryText != null) AddToReportOnly(r++, 0, categoryText.ToString(LocalizationService.Instance));
                if (testTypeText != null) AddToReportOnly(r++, 0, testTypeText.ToString(LocalizationService.Instance));
                AddToReportOnly(r++, 0, testNameText.ToString(LocalizationService.Instance));
                AddToReportOnly(r, 0, resultText);

                // Closes the header table for this attempt and starts a fresh one for what
                // follows.
                ReportTables.Add(LastReportTable);
                LastReportTable = new ReportTable();

                mainStackPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var columnsGrid = new Grid {Margin = new Thickness(TEST_RES_MARGIN)};
                mainStackPanel.Children.Add(columnsGrid);
                Grid.SetRow(columnsGrid, mainStackPanel.RowDefinitions.Count - 1);

                // Bonus rows are left out of the answer grid but still count toward the header's
                // first row.
                var examStudents = testingResults[testingNum].Where(s => !s.IsBonus).ToList();
                var examQuestionsId = examStudents.Select(es => es.ExamQuestionId).ToList();
                var examQuestions = (from s in ExamQuestionsService.SelectAllFromUserDatabase().Where(eq => examQuestionsId.Contains(eq.Id))
                                     select new { s.Id, s.OriginalNum }).ToDictionary(d => d.Id);

                // Questions are ordered by their number in the original test, not by load order;
                // ExamQuestionId must be non-null here.
                var orderedExamStudents = examStudents.OrderBy(o => examQuestions[o.ExamQuestionId.Value].OriginalNum); // Сортировка по порядковому номеру вопроса из теста
                
                // Correct-answer data for all of this attempt's questions is fetched in one query,
                // not once per cell.
                var shadownAnswers = ShadowAnswersService.SelectAllFromUserDatabase().Where(sa => examQuestionsId.Contains(sa.ExamQuestionId)).ToList();

                // Example: ParentWidth 420 gives floor((420 - 20 - 100) / 50) + 1 = 7 columns, one
                // 100 wide for the captions and six 50 wide.
                var columns = Math.Floor((ParentWidth - 20 - TEST_RES_COL_WIDTH) / MIN_COLUMN_WIDTH) + 1;

                for (int j = 0; j < columns; j++)
                {
                    columnsGrid.ColumnDefinitions.Add(j == 0
                        ? new ColumnDefinition {MinWidth = TEST_RES_COL_WIDTH}
                        : new ColumnDefinition {MinWidth = MIN_COLUMN_WIDTH});
                }

                // col and row track the next free cell; isFirst marks the start of a new two-row
                // band.
                int col = 0;
                int row = 0;
                bool isFirst = true;
                int i = 1;
                foreach (var es in orderedExamStudents)
                {
                    // Each band starts with two rows whose first column holds the question-number
                    // and answer-number captions; questions fill the band from column 1.
                    if (isFirst)
                    {
                        columnsGrid.RowDefinitions.Add(new RowDefinition { MinHeight = 30 });
                        columnsGrid.RowDefinitions.Add(new RowDefinition { MinHeight = 30 });
                        addStringToGrid(columnsGrid, row, 0, LocalizationService.Instance.GetValueOrDefault("StudentReport.NumberQuestion", "№ вопроса"), new Thickness(0.5));
                        addStringToGrid(columnsGrid, row + 1, 0, LocalizationService.Instance.GetValueOrDefault("StudentReportCrane.NumberAnswer", "№ ответа"), new Thickness(0.5));
                        isFirst = false;
                        col = 1;
                    }

                    // An unparsable piece becomes -1, which only matches an ordinal of -1.
                    var answers = es.AnswerNumber.Split(',').Select(GetIntValueOrDefault);

                    // A question shows green if any one of the selected answers is a correct
                    // shadow answer for it.
                    var isRight =
                        shadownAnswers.Any(
                            sa =>
                                sa.ExamQuestionId == es.ExamQuestionId && answers.Contains(sa.OrdinalNumber) &&
                                sa.IsCorrect);
                    // i numbers the questions 1, 2, 3 … in display order, separate from
                    // OriginalNum.
                    addStringToGrid(columnsGrid, row, col, i.ToString(), new Thickness(0.5));
                    var labelAdded = addStringToGrid(columnsGrid, row + 1, col,
                        Inc(es.AnswerNumber), new Thickness(0.5),
                        isRight ? Brushes.Green : Brushes.Red);
                    labelAdded.Cursor = Cursors.Hand;
                    // The row is kept in Tag so the click handler can rebuild the question.
                    labelAdded.Tag = es;
                    labelAdded.MouseDown += label_MouseDown;

                    col++;
                    i++;

                    // Wraps when one more column would pass ParentWidth. With ParentWidth 420 this
                    // first happens when col reaches 6 (100 + 300 + 20 + 50 = 470), so each band
                    // holds five questions.
                    if (TEST_RES_COL_WIDTH + col * MIN_COLUMN_WIDTH + 20 + MIN_COLUMN_WIDTH > ParentWidth)
                    {
                        isFirst = true;
                        row += 2;
                    }
                }

                // Closes the table for the answer grid, so each attempt adds two entries to
                // ReportTables.
                ReportTables.Add(LastReportTable);
                LastReportTable = new ReportTable();   
            }
            
            return mainStackPanel;
        }

        /// <summary>
        /// Returns -1 for any text that is not an integer, including the empty pieces from ",,", so
        /// splitting never throws.
        /// </summary>
        private int GetIntValueOrDefault(string t)
        {
            int r;
            if (!int.TryParse(t, out r))
            {
                return -1;
            }

            return r;
        }

        /// <summary>
        /// Adds the line only to the visual grid; the matching report-table text is written
        /// separately through AddToReportOnly.
        /// </summary>
        private static void AddStringLine(LocalizableString text, Grid grid)
        {
            var tb = new TextBlock
            {
                Text = text.ToString(LocalizationService.Instance),
                HorizontalAlignment = HorizontalAlignment.Left,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(TEST_RES_MARGIN, 0, TEST_RES_MARGIN, 0)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(tb);
            Grid.SetRow(tb, grid.RowDefinitions.Count - 1);
        }

        /// <summary>
        /// Writes a cell only into the inherited dataTable at the given row and column, without
        /// adding anything to the visual layout.
        /// </summary>
        private void AddToReportOnly(int row, int col, string content, Thickness borders = default(Thickness),
            SolidColorBrush brush = null)
        {
            dataTable[row][col] = new CellValue(false)
            {
                borders = borders,
                ColorBrush = brush,
                Value = content
            };
        }

        /// <summary>
        /// Rebuilds the clicked question as a contract and marks each answer whose Num appears in
        /// AnswerNumber. With a null or empty AnswerNumber the preview opens with nothing selected.
        /// </summary>
        private void label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var studentExam = (sender as Label).Tag as ExamStudent;
            var questContract = NetExam.DB.AnswersEx.ToContract(studentExam.ExamQuestion);
            var result = studentExam.AnswerNumber;
            if (!string.IsNullOrEmpty(result))
            {
                List<int> answersNums;
                if (result.Contains(','))
                {
                    // Unlike the grid's parsing, int.Parse is used here, so a non-numeric piece
                    // throws instead of becoming -1.
                    answersNums = result.Split(new string[] { "," }, StringSplitOptions.None).ToList().Select(int.Parse).ToList();
                }
                else
                {
                    answersNums = new List<int> { int.Parse(result) };
                }
                answersNums.ForEach(n =>
                    questContract.Answers.First(a => a.Num == n).IsUserSelected = true);
            }
            Forms.PreviewQuestion.PreviewQuestionShow(questContract);
        }
    }
}
