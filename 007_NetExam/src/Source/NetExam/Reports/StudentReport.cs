/*
 * Builds a WPF panel that reports one student's results for one exam, with one table per testing
 * attempt. ExecuteReport groups the student's ExamStudent records for the exam by TestingNum. For
 * each attempt it lays out a grid with the ticket name, the student's answers, a pass/fail cell
 * and extra rows for bonus tickets. Each answer cell holds its ExamStudent record in Tag, and a
 * click on it opens a question preview built by label_MouseDown. ReportTables is rebuilt on every
 * ExecuteReport call, and a LastReportTable from ReportBase is collected for each attempt.
 */
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.Toolkit.WPF.Localization;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NetExam.Reports
{
    /// <summary>
    /// Отчёт по экзамену для студента
    /// </summary>
    public class StudentReport : ReportBase
    {
        /// <summary>
        /// Сервис работы с билетами
        /// </summary>
        [Dependency]
        public ITicketService TicketService { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public StudentReport()
        {
            // Runs in the constructor so that the [Dependency] TicketService property is available
            // before ExecuteReport needs it for bonus ticket names.
            this.BuildUp();
        }

        /// <summary>
        /// Цвет 1-го блока
        /// </summary>
        public static string Block1Color => "B2BF91";

        /// <summary>
        /// Цвет 2-го блока
        /// </summary>
        public static string Block2Color => "9F779C";

        /// <summary>
        /// Цвет 3-го блока
        /// </summary>
        public static string Block3Color => "D8CB7C";

        /// <summary>
        /// Цвет 4-го блока
        /// </summary>
        public static string Block4Color => "7B9BB2";

        /// <summary>
        /// Преобразовать строку в цвет
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private Color StrToColor(string str)
        {
            // BitConverter follows machine byte order. On a little-endian machine "80B2BF91"
            // becomes the bytes 91,BF,B2,80, read as A=80, R=B2, G=BF, B=91. A six-digit string
            // leaves the top byte zero, so alpha comes out 0.
            byte[] colors = BitConverter.GetBytes(int.Parse(str, System.Globalization.NumberStyles.HexNumber));
            return Color.FromArgb(colors[3], colors[2], colors[1], colors[0]);
        }

        /// <summary>
        /// Студент
        /// </summary>
        public Student Student { get; set; }
        public Exam Exam { get; set; }

        /// <summary>
        /// Adds one to each number in a comma-separated list, so stored "0,2" is shown as "1,3".
        /// Null or empty input gives an empty string, and a non-numeric item throws
        /// FormatException.
        /// </summary>
        public string Inc(string str)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;
            return string.Join(",", str.Split(new string[] { "," }, StringSplitOptions.None).ToList().Select(s => (int.Parse(s) + 1).ToString()).ToArray());
        }

        /// <summary>
        /// Отчёты-таблицы
        /// </summary>
        public List<ReportTable> ReportTables { get; protected set; }

        /// <summary>
        /// Получить отчёт по студенту
        /// </summary>
        /// <returns></returns>
        public override Panel ExecuteReport()
        {
            // A new list is created on each call, so repeated runs do not pile up tables from
            // earlier runs.
            ReportTables = new List<ReportTable>();

            var bodyGrid = new Grid();

            var ESs = Student.ExamStudents.Where(es => es.Exam.Id == Exam.Id);

            // Each distinct attempt number, in ascending order, gets its own auto-height row in
            // the outer grid and its own ticket grid.
            foreach (int testingNum in ESs.Select(s => s.TestingNum).Distinct().OrderBy(t => t))
            {
                bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });

                var ticketGrid = new Grid { Margin = new Thickness(10) };

                CreateTitleSplitter(ticketGrid, 0, 0, LocalizationService.Instance.GetValueOrDefault("StudentReport.Bilet", "Билет"), LocalizationService.Instance.GetValueOrDefault("StudentReport.NumberQuestion", "№ вопроса"), new Thickness(0.5));

                bool isEssay;
                int questNum;

                isEssay = Exam.Metodik == 2 || Exam.Metodik == 5;

                questNum = 20;

                if (isEssay)
                {
                    if (Exam.Metodik == 2)
                        questNum = 25;
                    else
                    if (Exam.Metodik == 5)
                        questNum = 15;
                }

                isEssay = true;
                // The column count follows the student's own non-bonus answers for this attempt.
                // For example, 20 such records give question columns 1..20 and the result in
                // column 21.
                questNum = ESs.Count(es => es.TestingNum == testingNum && es.IsBonus == false);

                for (int quest = 1; quest <= questNum; quest++)
                {
                    var label = addStringToGrid(ticketGrid, 0, quest, quest.ToString(), new Thickness(.5));
                    // With isEssay true the numbers are black. Otherwise questions 1–5, 6–10,
                    // 11–15 and 16–20 take Block1, Block2, Block4 and Block3 in that order, and
                    // anything above 20 is black.
                    string _color = isEssay ? "000000" : quest <= 5 ? Block1Color : quest <= 10 ? Block2Color : quest <= 15 ? Block4Color : quest <= 20 ? Block3Color : "000000";
                    label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + _color));
                }

                #region Добавление недостающих строк и столбцов со задаными размерами

                // Tops the grid up to a header row and one answer row, each 30 px high.
                while (ticketGrid.RowDefinitions.Count < 2)
                {
                    ticketGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
                }
                // Column 0 is for the ticket name, columns 1..questNum for answers and questNum+1
                // for the result. The indexing below needs all of them to exist.
                while (ticketGrid.ColumnDefinitions.Count < (questNum + 2))
                {
                    ticketGrid.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 25 });
                }

                addStringToGrid(ticketGrid, 0, questNum + 1, LocalizationService.Instance.GetValueOrDefault("StudentReport.Result", "Результат"), new Thickness(.5));

                // Fixed sizes set after padding: a 75 px result column, a 50 px header row and a
                // 144 px ticket-name column.
                ticketGrid.ColumnDefinitions[questNum + 1].Width = new GridLength(75);
                ticketGrid.RowDefinitions[0].Height = new GridLength(50);
                ticketGrid.ColumnDefinitions[0].Width = new GridLength(144);

                #endregion Добавление недостающих строк и столбцов со задаными размерами

                string ticketName = NetExam.Controls.Lesson.ExtractTicketName(Exam, Student, testingNum, (NetExamClient.NetExamSrvClient.TestProcedure)Exam.Metodik);
                var ticketNameSplit = ticketName.Split(' ');
                var cl1 = addStringToGrid(ticketGrid, 1, 0, ticketName, new Thickness(.5));
                cl1.HorizontalAlignment = HorizontalAlignment.Center;

                // The coloured form expects the ticket name to have at least four space-separated
                // parts. Fewer would throw IndexOutOfRangeException on ticketNameSplit.
                if (!isEssay)
                {
                    StackPanel stackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    stackPanel.Children.Add(new TextBlock { Text = ticketNameSplit[0], Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block1Color)), Margin = new Thickness(2, 0, 0, 0) });
                    stackPanel.Children.Add(new TextBlock { Text = ticketNameSplit[1], Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block2Color)), Margin = new Thickness(2, 0, 0, 0) });
                    stackPanel.Children.Add(new TextBlock { Text = ticketNameSplit[2], Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block4Color)), Margin = new Thickness(2, 0, 0, 0) });
                    stackPanel.Children.Add(new TextBlock { Text = ticketNameSplit[3], Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block3Color)), Margin = new Thickness(2, 0, 0, 0) });

                    cl1.Content = stackPanel;
                }

                int cl = 1;
                // Answers go into row 1 from column 1 in OriginalNum order, not in the order they
                // were stored.
                foreach (var es in Student.ExamStudents.Where(s => s.Exam.Id == Exam.Id && s.TestingNum == testingNum && s.IsBonus == false).OrderBy(s => s.ExamQuestion.OriginalNum))
                {
                    Label answerLabel;
                    if (es.IsCorrect)
                    {
                        // The text shown is the stored answer number plus one. Green marks a
                        // correct answer and red a wrong one.
                        answerLabel = addStringToGrid(ticketGrid, 1, cl, Inc(es.AnswerNumber), new Thickness(.5), Brushes.Green);
                    }
                    else
                    {
                        answerLabel = addStringToGrid(ticketGrid, 1, cl, Inc(es.AnswerNumber), new Thickness(.5), Brushes.Red);
                    }

                    answerLabel.Cursor = Cursors.Hand;
                    // Tag carries the record so that label_MouseDown can rebuild the question
                    // preview from it.
                    answerLabel.Tag = es;
                    answerLabel.MouseDown += label_MouseDown;

                    cl++;
                }

                bool res = NetExam.Controls.Lesson.ExamIsCorrect(Exam, Student, testingNum);
                var cl5 = addStringToGrid(ticketGrid, 1, questNum + 1, res ? LocalizationService.Instance.GetValueOrDefault("StudentReport.Make", "СДАН") : LocalizationService.Instance.GetValueOrDefault("StudentReport.Unmake", "НЕ СДАН"), new Thickness(.5));
                cl5.Foreground = res ? Brushes.Green : Brushes.Red;
                // The span is set on the element two levels above the label, which holds the
                // result cell in the grid. Spanning 5 rows lets the pass/fail cell reach down
                // beside the bonus-ticket rows added below.
                Grid.SetRowSpan((cl5.Parent as FrameworkElement).Parent as FrameworkElement, 5);

                // Each distinct bonus ticket of this attempt adds one row. Records whose question
                // has no TicketId are skipped.
                foreach (var doubleTicket in Student.ExamStudents.Where(s => s.Exam.Id == Exam.Id && s.TestingNum == testingNum && s.IsBonus).Select(s => s.ExamQuestion.TicketId).Distinct().ToList())
                {
                    if (doubleTicket != null)
                    {
                        var ticketId = (Guid)doubleTicket;
                        ticketGrid.RowDefinitions.Add(new RowDefinition());
                        // First throws if the service returns no ticket for the id.
                        var cl6 = addStringToGrid(ticketGrid, ticketGrid.RowDefinitions.Count - 1, 0, TicketService.GetTicketsByIds(new Guid[] { ticketId }).First().Name, new Thickness(.5));
                        // The OriginalNum of the first bonus record for the ticket picks the
                        // row-name colour. For example, 7 falls under 10 and gives Block2, while
                        // 20 or more keeps the default foreground. Value throws if OriginalNum is
                        // null.
                        var numbers = Student.ExamStudents.Where(s => s.Exam.Id == Exam.Id && s.TestingNum == testingNum && s.IsBonus && s.ExamQuestion.TicketId == ticketId).Select(s => s.ExamQuestion.OriginalNum.Value).First();
                        if (numbers < 5)
                        {
                            cl6.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block1Color));
                        }
                        else if (numbers < 10)
                        {
                            cl6.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block2Color));
                        }
                        else if (numbers < 15)
                        {
                            cl6.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block4Color));
                        }
                        else if (numbers < 20)
                        {
                            cl6.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block3Color));
                        }
                        // Bonus rows always have 20 answer slots, OriginalNum 0..19 mapped to
                        // columns 1..20. A slot with no matching record gets an empty cell so the
                        // row stays filled.
                        for (int i = 0; i < 20; i++)
                        {
                            var es = Student.ExamStudents.FirstOrDefault(s => s.Exam.Id == Exam.Id && s.TestingNum == testingNum && s.IsBonus && s.ExamQuestion.OriginalNum == i && s.ExamQuestion.TicketId == ticketId);
                            if (es == null)
                            {
                                addStringToGrid(ticketGrid, ticketGrid.RowDefinitions.Count - 1, i + 1, string.Empty, new Thickness(.5));
                            }
                            else
                            {
                                if (es.IsCorrect)
                                {
                                    cl6 = addStringToGrid(ticketGrid, ticketGrid.RowDefinitions.Count - 1, i + 1, Inc(es.AnswerNumber), new Thickness(.5), Brushes.Green);
                                }
                                else
                                {
                                    cl6 = addStringToGrid(ticketGrid, ticketGrid.RowDefinitions.Count - 1, i + 1, Inc(es.AnswerNumber), new Thickness(.5), Brushes.Red);
                                }

                                cl6.Cursor = Cursors.Hand;
                                cl6.Tag = es;
                                cl6.MouseDown += label_MouseDown;
                            }
                        }
                    }
                }

                bodyGrid.Children.Add(ticketGrid);
                // LastReportTable is stored for this ticket and then replaced with a fresh
                // instance, so the next ticket's table starts separately.
                ReportTables.Add(LastReportTable);
                LastReportTable = new ReportTable();
                // The ticket grid goes into the row added at the start of this iteration, which is
                // the last row of bodyGrid.
                Grid.SetRow(ticketGrid, bodyGrid.RowDefinitions.Count - 1);
            }

            return bodyGrid;
        }

        private void label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender must be one of the answer labels created above, whose Tag holds an
            // ExamStudent.
            var es = (sender as Label).Tag as ExamStudent;

            var questContract = DB.AnswersEx.ToContract(es.ExamQuestion);

            // Marks the correct options on the preview contract by matching each answer's Num to
            // the stored OrdinalNumber. First throws if no option matches.
            foreach (var answerCurrect in es.ExamQuestion.ShadowAnswers.Where(a => a.IsCorrect))
            {
                questContract.Answers.First(a => a.Num == answerCurrect.OrdinalNumber).IsCorrect = true;
            }

            // Stored answer numbers are matched to Num as they are, without the +1 that Inc
            // applies for display.
            var studentAnswer = es.AnswerNumber;

            if (!string.IsNullOrEmpty(studentAnswer))
            {
                List<int> studentNum;

                if (studentAnswer.Contains(','))
                {
                    // Splitting on commas covers both multi-answer strings such as "0,3" and
                    // single values. The else branch only parses a single number directly.
                    studentNum = studentAnswer.Split(new string[] { "," }, StringSplitOptions.None).ToList().Select(v => int.Parse(v)).ToList();
                }
                else
                {
                    studentNum = new List<int> { int.Parse(studentAnswer) };
                }

                studentNum.ForEach(n =>
                    questContract.Answers.Where(a => a.Num == n).First().IsUserSelected = true);
            }

            // Opens the preview with the correct answers and the student's choices marked.
            Forms.PreviewQuestion.PreviewQuestionShow(questContract);
        }

    }
}
