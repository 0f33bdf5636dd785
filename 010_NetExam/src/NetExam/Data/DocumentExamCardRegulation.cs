/*
 * Builds the printable exam-card tables for one student's archived exam as WPF grids. There is a
 * main table for the regular questions and, when the student received bonus questions, an
 * additional table for those. Both builders follow the same path: load the exam's student-question
 * rows, map them to resolved questions by question id, and collect the distinct ticket groups of
 * this student's bonus questions. Each then lays out a six-row grid whose column 0 holds localized
 * labels. The bonus-group count links the two tables: it replaces the main result with an
 * additional-block label and decides whether the additional table is built at all.
 */
using Common;
using NetExam.DataAccess.DB.Entities;
using NetExam.DataUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NetExam.DB.Database;

namespace NetExam.Template
{
    /// <summary>
    /// Regulation variant of the exam card; it overrides only the two table builders and passes its
    /// constructor arguments to the base unchanged.
    /// </summary>
    class DocumentExamCardRegulation : DocumentExamCardBase
    {
        public DocumentExamCardRegulation(ExamArchive examArchive, double width, double height, bool showAdditionalBlockAlways) : base(examArchive, width, height, showAdditionalBlockAlways)
        {
        }

        /// <summary>
        /// Rows are: 0 the header, 1 question numbers, 2 the student's answers, 3 the correct
        /// answers for wrong replies, 4 the elapsed time and 5 the result.
        /// </summary>
        protected override FrameworkElement GenerateExamCardMainTable(ExamArchive examArchive)
        {
            var grid = new Grid();
            var questions = GetExamStudents(examArchive);
            // Every lookup below indexes this map by question_id, so each of the student's rows
            // must have an entry here.
            var questionsMap = GetQuestionDictByExamStudents(questions);

            // Distinct ticket groups of this student's bonus questions, e.g. bonus questions in
            // groups A, A, B give [A, B]. Only whether the list is empty matters in this method.
            var bonusQuests = (from q in questions.Where(q => q.isBonus && q.student_id == examArchive.Student_id) select questionsMap[q.question_id].TicketGroupId).Distinct().ToList();

            // metodik 2 gives 25 answer columns, any other value gives 20; one extra column 0 is
            // added for the row labels.
            var countAnswers = examArchive.Exam.metodik == 2 ? 25 : 20;
            while (grid.RowDefinitions.Count < 6)
                grid.RowDefinitions.Add(new RowDefinition { MinHeight = 25 });
            while (grid.ColumnDefinitions.Count < countAnswers + 1)
                grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 5 });
            int index = 1;
            // i walks grid rows 1 to 3; rows 0, 4 and 5 are filled after the loop.
            for (int i = 1; i < 4; i++)
            {
                for (index = 1; index <= countAnswers; index++)
                {
                    Border textBlock = null;
                    if (i == 1)
                        textBlock = GenerateUtils.GetNewBorder(index.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    if (i == 2)
                    {
                        // OriginalNum is zero-based while columns start at 1, so column 1 shows
                        // OriginalNum 0. First throws if the student has no regular question at a
                        // position, so the card needs a full set of countAnswers regular
                        // questions.
                        var q = questions.First(s => !s.isBonus && questionsMap[s.question_id].OriginalNum == index - 1 && s.student_id == examArchive.Student_id);
                        // An empty answerNumber prints as "-" instead of a blank cell.
                        textBlock = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(q.answerNumber) ? "-" : GenerateUtils.Inc(q.answerNumber));
                        Border correctAnswers;
                        // A correct reply leaves the examiner-marks cell empty; a wrong one shows
                        // the correct answer numbers there.
                        if (q.isCorrect)
                        {
                            correctAnswers = GenerateUtils.GetNewBorder("");
                        }
                        else
                        {
                            correctAnswers = GenerateUtils.GetNewBorder(
                                GetCorrectAnswerNumbers(q)); 
                        }

                        grid.Children.Add(correctAnswers);
                        // i + 1 is row 3, the examiner-marks row, directly under the student's
                        // answer.
                        Grid.SetRow(correctAnswers, i + 1);
                        Grid.SetColumn(correctAnswers, index);
                    }
                    // On the i == 3 pass nothing sets textBlock, so an empty bordered cell goes
                    // into row 3. It shares each cell with the correct-answer border added during
                    // the i == 2 pass.
                    textBlock = textBlock ?? GenerateUtils.GetNewBorder("");
                    grid.Children.Add(textBlock);
                    Grid.SetRow(textBlock, i);
                    Grid.SetColumn(textBlock, index);
                }
                index = 1;
            }

            // Header for row 0; it is given no row, so it defaults to 0 and spans column 0 plus
            // every answer column.
            Border mainBlockQuestionTextBlock = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportMainBlockQuestions", "Основной блок вопросов"));
            
            (mainBlockQuestionTextBlock.Child as TextBlock).FontSize = 12;
            grid.Children.Add(mainBlockQuestionTextBlock);
            Grid.SetColumn(mainBlockQuestionTextBlock, 0);
            Grid.SetColumnSpan(mainBlockQuestionTextBlock, countAnswers + 1);
            var numberQuestionTextBlock = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportNumberQuestion", "Номер вопроса"));
            (numberQuestionTextBlock.Child as TextBlock).Margin = new Thickness(5, 5, 5, 5);
            (numberQuestionTextBlock.Child as TextBlock).FontSize = 12;
            (numberQuestionTextBlock.Child as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(numberQuestionTextBlock);
            Grid.SetRow(numberQuestionTextBlock, 1);

            var numberAnswerTextBlock =
                GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номер ответа"));
            (numberAnswerTextBlock.Child as TextBlock).Margin = new Thickness(5, 5, 5, 5);
            (numberAnswerTextBlock.Child as TextBlock).FontSize = 12;
            (numberAnswerTextBlock.Child as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(numberAnswerTextBlock);
            Grid.SetRow(numberAnswerTextBlock, 2);

            var markInspectorTextBlock =
                GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            (markInspectorTextBlock.Child as TextBlock).Margin = new Thickness(5, 5, 5, 5);
            (markInspectorTextBlock.Child as TextBlock).FontSize = 12;
            (markInspectorTextBlock.Child as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(markInspectorTextBlock);
            Grid.SetRow(markInspectorTextBlock, 3);

            var TimeExamTextBlock =
                GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportTimeExam", "Время решения"));
            (TimeExamTextBlock.Child as TextBlock).Margin = new Thickness(5, 5, 5, 5);
            (TimeExamTextBlock.Child as TextBlock).FontSize = 12;
            (TimeExamTextBlock.Child as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(TimeExamTextBlock);
            Grid.SetRow(TimeExamTextBlock, 4);

            var time = examArchive.ElapsedTime;
            // The hh specifier is the hours component of the TimeSpan, so whole days are dropped:
            // 26 hours prints as 02:00:00.
            var valueTextBlock = GenerateUtils.GetNewBorder(time.ToString(@"hh\:mm\:ss"));
            grid.Children.Add(valueTextBlock);
            Grid.SetRow(valueTextBlock, 4);
            Grid.SetColumn(valueTextBlock, 1);
            Grid.SetColumnSpan(valueTextBlock, countAnswers);

            var DOADTextBlock = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportDoneOrUndoneOrAdditionalBlock", "Результат  (сдал /не сдал/ дополнительный блок)"));
            (DOADTextBlock.Child as TextBlock).Margin = new Thickness(5, 5, 5, 5);
            (DOADTextBlock.Child as TextBlock).FontSize = 12;
            (DOADTextBlock.Child as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(DOADTextBlock);
            Grid.SetRow(DOADTextBlock, 5);

            var DOAD = examArchive.Result ? Common.Language.Instance.Get("PrintForm.ReportDone", "Сдал") : Common.Language.Instance.Get("PrintForm.ReportUnDone", "Не сдал");
            // Any bonus group overrides pass or fail: the result cell then names the additional
            // block, and the outcome appears in the additional table.
            if (bonusQuests.Count > 0)
                DOAD = Common.Language.Instance.Get("PrintForm.ReportAdditionalBlock", "Дополнительный блок"); 
            var valueDOADTextBlock = GenerateUtils.GetNewBorder(DOAD);
            grid.Children.Add(valueDOADTextBlock);
            Grid.SetRow(valueDOADTextBlock, 5);
            Grid.SetColumn(valueDOADTextBlock, 1);
            Grid.SetColumnSpan(valueDOADTextBlock, countAnswers);

            // Only the label column gets a fixed 160 width; the answer columns are sized from
            // their MinWidth and content.
            grid.ColumnDefinitions[0].Width = new GridLength(160);
            // The main table is wrapped in a thin black frame.
            return new Border
            {
                Child = grid,
                BorderThickness = new Thickness(0.5),
                BorderBrush = Brushes.Black
            };
        }
        /// <summary>
        /// Returns null when the student has no bonus questions. Otherwise it returns a grid with
        /// ten answer columns, filled from the bonus questions in OriginalNum order.
        /// </summary>
        protected override FrameworkElement GenerateExamCardAdditionalTable(ExamArchive examArchive)
        {
            var questions = GetExamStudents(examArchive);
            IDictionary<Guid, ResolvedExamStudentQuestion> questionsMap = GetQuestionDictByExamStudents(questions);

            var bonusQuests = (from q in questions.Where(q => q.isBonus && q.student_id == examArchive.Student_id) select questionsMap[q.question_id].TicketGroupId).Distinct().ToList();

            if (bonusQuests.Count == 0)
                return null;

            var grid = new Grid();

            // Column count still follows metodik, but only columns 1 to 10 are filled. The header,
            // time and result cells span 11 columns, so any further columns stay empty at MinWidth
            // 29.1.
            var countAnswers = examArchive.Exam.metodik == 2 ? 25 : 20;
            while (grid.RowDefinitions.Count < 6)
                grid.RowDefinitions.Add(new RowDefinition {MinHeight = 25});
            while (grid.ColumnDefinitions.Count < countAnswers + 1)
                grid.ColumnDefinitions.Add(new ColumnDefinition {MinWidth = 29.1});

            // This keeps the student's bonus questions from the collected groups, sorted by
            // OriginalNum. Position k goes to column k + 1, so only the first ten are shown.
            var orderedBonusQuestions = questions.Where(s => s.isBonus && bonusQuests.Any(id => questionsMap[s.question_id].TicketGroupId == id) && s.student_id == examArchive.Student_id).OrderBy(o => questionsMap[o.question_id].OriginalNum).ToArray();

            // Once set, hideBorder swaps the left and right halves for the answer-text cells
            // placed later in this pass.
            bool hideBorder = false;
            for (int i = 1; i < 4; i++)
            {
                for (int j = 1; j <= 10; j++)
                {
                    Border textBlock = null;
                    if (i == 1)
                        textBlock = GenerateUtils.GetNewBorder(j.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    else if (i == 2)
                    {
                        // Columns 1 to 5 take orderedBonusQuestions[0..4].
                        if (j < 6)
                        {
                            // заполняются левые 5 колонок
                            ExamStudent q = null;
                            // The length check stops short arrays from throwing; missing positions
                            // get empty cells.
                            if (orderedBonusQuestions.Length > j - 1)
                                q = orderedBonusQuestions[j - 1];
                            if (q is null)
                            {
                                textBlock = GenerateUtils.GetNewBorder("");

                                var correctAnswers = GenerateUtils.GetNewBorder("");
                                grid.Children.Add(correctAnswers);
                                Grid.SetRow(correctAnswers, 2 + 1);
                                Grid.SetColumn(correctAnswers, j);

                                // A missing question at column 1 means the ordered list is empty.
                                // In that case the flag is set and applies to this cell's
                                // placement and to every later cell.
                                if (j == 1)
                                    hideBorder = true;
                            }
                            else
                            {
                                textBlock = GenerateUtils.GetNewBorder(
                                    string.IsNullOrEmpty(q.answerNumber) ? "-" : GenerateUtils.Inc(q.answerNumber));

                                Border correctAnswers;
                                if (!q.isCorrect)
                                    correctAnswers = GenerateUtils.GetNewBorder(
                                        GetCorrectAnswerNumbers(q));
                                else
                                {
                                    correctAnswers = GenerateUtils.GetNewBorder("");
                                }

                                grid.Children.Add(correctAnswers);
                                Grid.SetRow(correctAnswers, 2 + 1);
                                Grid.SetColumn(correctAnswers, hideBorder ? j - 5 : j);
                            }
                        }
                        else
                        // заполняются правые 5 колонок
                        if (j > 5)
                        {
                            ExamStudent q = null;
                            if (orderedBonusQuestions.Length > j - 1)
                                q = orderedBonusQuestions[j - 1];
                            if (q == null)
                            {
                                textBlock = GenerateUtils.GetNewBorder("");

                                var correctAnswers = GenerateUtils.GetNewBorder("");
                                grid.Children.Add(correctAnswers);
                                Grid.SetRow(correctAnswers, 2 + 1);
                                Grid.SetColumn(correctAnswers, j);
                            }
                            else
                            {
                                textBlock = GenerateUtils.GetNewBorder(
                                    string.IsNullOrEmpty(q.answerNumber) ? "-" : GenerateUtils.Inc(q.answerNumber));

                                Border correctAnswers;
                                if (!q.isCorrect)
                                    correctAnswers = GenerateUtils.GetNewBorder(
                                        GetCorrectAnswerNumbers(q));
                                else    
                                {
                                    correctAnswers = GenerateUtils.GetNewBorder("");
                                }


                                grid.Children.Add(correctAnswers);
                                // i is 2 inside this branch, so i + 1 is row 3, the same row the
                                // left half uses.
                                Grid.SetRow(correctAnswers, i + 1);
                                Grid.SetColumn(correctAnswers, hideBorder ? j - 5 : j);
                            }
                        }
                        else
                        {
                            textBlock = GenerateUtils.GetNewBorder("");
                            var correctAnswers = GenerateUtils.GetNewBorder("");
                            grid.Children.Add(correctAnswers);
                            Grid.SetRow(correctAnswers, i );
                            Grid.SetColumn(correctAnswers, j);
                        }
                    }

                    if(textBlock == null)
                        textBlock = GenerateUtils.GetNewBorder("");

                    grid.Children.Add(textBlock);
                    Grid.SetRow(textBlock, i);

                    // When swapped, j = 1 lands in column 6 and j = 6 in column 1.
                    if (hideBorder)
                    {
                        if (j > 5)
                            Grid.SetColumn(textBlock, j - 5);
                        else
                            Grid.SetColumn(textBlock, j + 5);
                    }
                    else
                    {
                        Grid.SetColumn(textBlock, j);
                    }
                }
            }

            // The header spans 11 columns: the label column plus the ten answer columns.
            Border mainBlockQuestionTextBlock = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportAdditionalBlockQuestions", "Дополнительный блок вопросов"));
            
            (mainBlockQuestionTextBlock.Child as TextBlock).FontSize = 12;
            grid.Children.Add(mainBlockQuestionTextBlock);
            Grid.SetColumn(mainBlockQuestionTextBlock, 0);
            Grid.SetColumnSpan(mainBlockQuestionTextBlock, 11);
            var numberQuestionTextBlock = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportNumberQuestion", "Номер вопроса"));
            (numberQuestionTextBlock.Child as TextBlock).Margin = new Thickness(5, 5, 5, 5);
            (numberQuestionTextBlock.Child as TextBlock).FontSize = 12;
            (numberQuestionTextBlock.Child as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(numberQuestionTextBlock);
            Grid.SetRow(numberQuestionTextBlock, 1);

            var numberAnswerTextBlock =
                GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номер ответа"));
            (numberAnswerTextBlock.Child as TextBlock).Margin = new Thickness(5, 5, 5, 5);
            (numberAnswerTextBlock.Child as TextBlock).FontSize = 12;
            (numberAnswerTextBlock.Child as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(numberAnswerTextBlock);
            Grid.SetRow(numberAnswerTextBlock, 2);

            var markInspectorTextBlock =
                GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            (markInspectorTextBlock.Child as TextBlock).Margin = new Thickness(5, 5, 5, 5);
            (markInspectorTextBlock.Child as TextBlock).FontSize = 12;
            (markInspectorTextBlock.Child as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(markInspectorTextBlock);
            Grid.SetRow(markInspectorTextBlock, 3);

            var TimeExamTextBlock =
                GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportTimeExam", "Время решения"));
            (TimeExamTextBlock.Child as TextBlock).Margin = new Thickness(5, 5, 5, 5);
            (TimeExamTextBlock.Child as TextBlock).FontSize = 12;
            (TimeExamTextBlock.Child as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(TimeExamTextBlock);
            Grid.SetRow(TimeExamTextBlock, 4);

            var time = examArchive.ElapsedBonusTime;
            // A null or non-positive bonus time prints as an empty cell; 90 seconds prints as
            // 00:01:30.
            var valueTextBlock = GenerateUtils.GetNewBorder((!(time.HasValue && time.Value.TotalSeconds > 0) ? "" : time.Value.ToString(@"hh\:mm\:ss")));
            grid.Children.Add(valueTextBlock);
            Grid.SetRow(valueTextBlock, 4);
            Grid.SetColumn(valueTextBlock, 1);
            Grid.SetColumnSpan(valueTextBlock, 10);

            var DOADTextBlock = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportResultDoneOrUndone", "Результат  (сдал /не сдал)"));
            (DOADTextBlock.Child as TextBlock).Margin = new Thickness(5, 5, 5, 5);
            (DOADTextBlock.Child as TextBlock).FontSize = 12;
            (DOADTextBlock.Child as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(DOADTextBlock);
            Grid.SetRow(DOADTextBlock, 5);

            // The pass or fail text comes from the archive's overall Result, the same flag the
            // main table would show without bonus groups.
            var DOAD = examArchive.Result ? Common.Language.Instance.Get("PrintForm.ReportDone", "Сдал") : Common.Language.Instance.Get("PrintForm.ReportUnDone", "Не сдал");
            if (!bonusQuests.Any())
                DOAD = "";
            var valueDOADTextBlock = GenerateUtils.GetNewBorder(DOAD);
            grid.Children.Add(valueDOADTextBlock);
            Grid.SetRow(valueDOADTextBlock, 5);
            Grid.SetColumn(valueDOADTextBlock, 1);
            Grid.SetColumnSpan(valueDOADTextBlock, 10);

            grid.ColumnDefinitions[0].Width = new GridLength(160);
            // The grid is returned without the outer frame that the main table gets.
            return grid;
        }
    }
}
