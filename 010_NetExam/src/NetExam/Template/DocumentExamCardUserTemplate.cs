/*
 * Lays out the answer grids of one student's printed exam card: a main table for the 20 regular
 * questions and, when the student has bonus answers, an additional table for up to two blocks of
 * five bonus questions. Both methods load the archived answers with GetExamStudents, look up each
 * answer's question data with GetQuestionDictByExamStudents, and keep only rows whose student_id
 * equals the archive's Student_id. Each grid keeps column 0 for row labels and puts per-question
 * cells from column 1 on. The rows are a header, question numbers, the given answers, examiner
 * marks (the correct answers when an answer is wrong), elapsed time and the result. Both methods
 * override members of DocumentExamCardBase, which gets the archive and page size from the
 * constructor.
 */
using NetExam.DataAccess.DB;
using NetExam.DataAccess.DB.Entities;
using NetExam.DataAccess.Logic;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NetExam.DB.Database;
using Common;

namespace NetExam.Template
{
    class DocumentExamCardUserTemplate : DocumentExamCardBase
    {
        /// <summary>
        /// Passes the archive, width and height to DocumentExamCardBase together with a fixed true,
        /// and keeps no state of its own.
        /// </summary>
        public DocumentExamCardUserTemplate(ExamArchive examArchive, double width, double height) : base(examArchive, width, height, true)
        {


        }

        /// <summary>
        /// Builds a 6-row by 21-column grid for the 20 regular answers of the archive's student and
        /// wraps it in a thin black border. The result row says the student went to the additional
        /// block whenever any bonus answers exist.
        /// </summary>
        protected override FrameworkElement GenerateExamCardMainTable(ExamArchive examArchive)
        {
            Grid dataTable = new Grid();

            List<ExamStudent> examStudentList = GetExamStudents(examArchive);

            // Question data keyed by question id; every answer's question_id must be present, or
            // the lookups below throw KeyNotFoundException.
            var questionDict = GetQuestionDictByExamStudents(examStudentList);
            // Список блоков с доп вопросами
            var addBlockList = examStudentList.Where(q => q.isBonus && q.student_id == examArchive.Student_id).Select(q => questionDict[q.question_id].TicketGroupId).Distinct().ToList();

            // The main block always has 20 questions, so the grid gets 21 columns, with column 0
            // for the labels.
            int colCount = 20;
            // Row 0 is the block header, rows 1 to 3 are filled by the loop below, row 4 is the
            // solution time and row 5 is the result.
            while (dataTable.RowDefinitions.Count < 6)
            {
                dataTable.RowDefinitions.Add(new RowDefinition() { MinHeight = 25 });
            }
            while (dataTable.ColumnDefinitions.Count < colCount + 1)
            {
                dataTable.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 5 });
            }
            // index lives outside the loops so that each row pass restarts it at 1 (see the reset
            // after the inner loop).
            int index = 1;
            // Row 1 gets the question numbers, row 2 the given answers, and row 3 only empty cells
            // from this pass, because the correct answers for row 3 are added while row 2 is being
            // filled.
            for (int row = 1; row < 4; row++)
            {
                for (; index <= colCount; index++)
                {
                    Border findFormTemplate = null;
                    switch (row)
                    {
                        case 1:
                            {
                                // Question numbers run from 1 to 20 and are formatted with the
                                // invariant culture.
                                findFormTemplate = GenerateUtils.GetNewBorder(index.ToString(CultureInfo.InvariantCulture));
                                break;
                            }
                        case 2:
                            {
                                // OriginalNum is zero-based here: column 1 shows the question with
                                // OriginalNum 0 and column 20 shows OriginalNum 19. First throws
                                // InvalidOperationException if the student has no non-bonus answer
                                // for any one of these 20 numbers.
                                var currentStudentAnswer = examStudentList.First(s => !s.isBonus && questionDict[s.question_id].OriginalNum == index - 1 && s.student_id == examArchive.Student_id);
                                // An empty or null answerNumber prints as "-"; any other value
                                // goes through GenerateUtils.Inc before it is shown.
                                findFormTemplate = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(currentStudentAnswer.answerNumber) ? "-" : GenerateUtils.Inc(currentStudentAnswer.answerNumber));
                                Border findFormTemplate2;
                                // A correct answer leaves the marks cell below blank; a wrong one
                                // shows the numbers from GetCorrectAnswerNumbers.
                                if (currentStudentAnswer.isCorrect)
                                {
                                    findFormTemplate2 = GenerateUtils.GetNewBorder("");
                                }
                                else
                                {
                                    findFormTemplate2 = GenerateUtils.GetNewBorder(GetCorrectAnswerNumbers(currentStudentAnswer));
                                }
                                dataTable.Children.Add(findFormTemplate2);
                                // row + 1 is the marks row (row 3), so this cell is placed ahead
                                // of the row 3 pass.
                                Grid.SetRow(findFormTemplate2, row + 1);
                                Grid.SetColumn(findFormTemplate2, index);
                                break; 
                            }
                    }

                    // Rows 1 and 2 always set a border above, so only row 3 reaches this fallback.
                    // Each marks cell therefore holds two borders: the correct-answer one added
                    // during row 2 and this empty one added afterwards.
                    if (findFormTemplate == null)
                    {
                        findFormTemplate = GenerateUtils.GetNewBorder("");
                    }

                    dataTable.Children.Add(findFormTemplate);
                    Grid.SetRow(findFormTemplate, row);
                    Grid.SetColumn(findFormTemplate, index);
                }
                // Without this reset, index would stay at 21 and the inner loop would not run for
                // rows 2 and 3.
                index = 1;
            }

            // The header has no row set, so it sits in row 0 and spans all 20 answer columns
            // starting at column 1.
            Border borderText = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportMainBlockQuestions", "Основной блок вопросов"));
            ((TextBlock)borderText.Child).FontSize = 12;
            dataTable.Children.Add(borderText);
            Grid.SetColumn(borderText, 1);
            Grid.SetColumnSpan(borderText, colCount);

            // The label cells for rows 1 to 5 share the same margin, font size and left alignment,
            // and occupy column 0.
            Border borderQuestionText = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportNumberQuestion", "Номер вопроса"));
            ((TextBlock)borderQuestionText.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)borderQuestionText.Child).FontSize = 12;
            ((TextBlock)borderQuestionText.Child).HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            dataTable.Children.Add(borderQuestionText);
            Grid.SetRow(borderQuestionText, 1);

            Border borderAnswerText = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номер ответа"));
            ((TextBlock)borderAnswerText.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)borderAnswerText.Child).FontSize = 12;
            ((TextBlock)borderAnswerText.Child).HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            dataTable.Children.Add(borderAnswerText);
            Grid.SetRow(borderAnswerText, 2);

            Border borderMarkText = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            ((TextBlock)borderMarkText.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)borderMarkText.Child).FontSize = 12;
            ((TextBlock)borderMarkText.Child).HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            dataTable.Children.Add(borderMarkText);

            Grid.SetRow(borderMarkText, 3);

            Border borderTimeText = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportTimeExam", "Время решения"));
            ((TextBlock)borderTimeText.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)borderTimeText.Child).FontSize = 12;
            ((TextBlock)borderTimeText.Child).HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            dataTable.Children.Add(borderTimeText);

            Grid.SetRow(borderTimeText, 4);
            // The elapsed time is shown as hours, minutes and seconds. For example, 1 h 5 min 30 s
            // prints as "01:05:30". The hh specifier prints only the hours component, so whole
            // days are not shown.
            TimeSpan timeSpan = examArchive.ElapsedTime;
            Border borderTimeOrText = GenerateUtils.GetNewBorder(timeSpan.ToString(@"hh\:mm\:ss"));
            dataTable.Children.Add(borderTimeOrText);

            Grid.SetRow(borderTimeOrText, 4);
            Grid.SetColumn(borderTimeOrText, 1);
            Grid.SetColumnSpan(borderTimeOrText, colCount);

            Border borderResultText = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportDoneOrUndoneOrAdditionalBlock", "Результат  (сдал /не сдал/ дополнительный блок)"));
            ((TextBlock)borderResultText.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)borderResultText.Child).FontSize = 12;
            ((TextBlock)borderResultText.Child).HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            dataTable.Children.Add(borderResultText);

            Grid.SetRow(borderResultText, 5);

            // The pass or fail text comes from examArchive.Result, but any bonus group for this
            // student replaces it with the additional-block text.
            string resultString = examArchive.Result ? Common.Language.Instance.Get("PrintForm.ReportDone", "Сдал") : Common.Language.Instance.Get("PrintForm.ReportUnDone", "Не сдал");
            if (addBlockList.Count > 0)
            {
                resultString = Common.Language.Instance.Get("PrintForm.ReportAdditionalBlock", "Дополнительный блок");
            }
            Border borderResult = GenerateUtils.GetNewBorder(resultString);
            dataTable.Children.Add(borderResult);

            Grid.SetRow(borderResult, 5);
            Grid.SetColumn(borderResult, 1);
            Grid.SetColumnSpan(borderResult, colCount);

            // Only the label column gets a fixed width of 160; the answer columns keep their
            // MinWidth of 5.
            dataTable.ColumnDefinitions[0].Width = new GridLength(160);

            // The main table is returned inside a 0.5-thick black border, unlike the additional
            // table, which is returned as a bare grid.
            return new Border() { Child = dataTable, BorderThickness = new Thickness(0.5), BorderBrush = Brushes.Black };
        }

        /// <summary>
        /// Builds the grid for the student's bonus answers, split into two blocks of five in
        /// columns 1 to 10. It returns null when the student has no bonus answers.
        /// </summary>
        protected override FrameworkElement GenerateExamCardAdditionalTable(ExamArchive examArchive)
        {
            var examStudentList = GetExamStudents(examArchive);
            // Only this student's bonus rows count; bonus answers of other students in the list do
            // not produce a table.
            bool hasBonusQuestions = examStudentList.Any(q => q.isBonus && q.student_id == examArchive.Student_id);
            if (!hasBonusQuestions)
            {
                return null;
            }

            Grid dataTable = new Grid();

            Guid block1TicketId = Guid.Empty;
            Guid block2TicketId = Guid.Empty;
            // The group list below keeps the distinct TicketGroupIds in order of first appearance,
            // so block 1 is the group met first in the answer list.
            var questionsMap = GetQuestionDictByExamStudents(examStudentList);
            // Список блоков с доп вопросами
            var addBlockList = examStudentList.Where(q => q.isBonus && q.student_id == examArchive.Student_id).Select(q => questionsMap[q.question_id].TicketGroupId).Distinct().ToList();

            // For metodik 2 there are 26 columns, otherwise 21. The cells and spans below only use
            // columns 0 to 10, so the remaining columns just add their MinWidth.
            var colCount = examArchive.Exam.metodik == 2 ? 25 : 20;
            // With one group, only block 1 gets an id. With any other count, both ids stay
            // Guid.Empty, and the block filters then match only questions whose TicketGroupId is
            // Guid.Empty.
            if (addBlockList.Count == 2)
            {
                block1TicketId = addBlockList[0];
                block2TicketId = addBlockList[1];
            }
            else if (addBlockList.Count == 1)
            {
                block1TicketId = addBlockList[0];
            }

            while (dataTable.RowDefinitions.Count < 6)
            {
                dataTable.RowDefinitions.Add(new RowDefinition() { MinHeight = 25 });
            }
            while (dataTable.ColumnDefinitions.Count < colCount + 1)
            {
                dataTable.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 29.1 });
            }

            // Each block holds this student's bonus answers of one group, ordered by OriginalNum,
            // so their position in the array decides their column.
            var block1 = examStudentList.Where(s => s.isBonus && questionsMap[s.question_id].TicketGroupId == block1TicketId && s.student_id == examArchive.Student_id).OrderBy(o => questionsMap[o.question_id].OriginalNum).ToArray();
            var block2 = examStudentList.Where(s => s.isBonus && questionsMap[s.question_id].TicketGroupId == block2TicketId && s.student_id == examArchive.Student_id).OrderBy(o => questionsMap[o.question_id].OriginalNum).ToArray();

            int index = 1;
            // skip turns true when block 1 has no answer for its first slot. From then on, the
            // cells of the two halves trade places, so block 2 is printed in columns 1 to 5.
            bool skip = false;
            for (int row = 1; row < 4; row++)
            {
                // Ten columns per row: indices 1 to 5 belong to block 1 and indices 6 to 10 to
                // block 2.
                for (; index <= 10; index++)
                {
                    Border findFormTemplate = null;
                    switch (row)
                    {
                        case 1:
                            {
                                findFormTemplate = GenerateUtils.GetNewBorder(index.ToString(CultureInfo.InvariantCulture));
                                break;
                            }
                        case 2:
                            {
                                // Block 1 fills at most five slots. Entries past the fifth are not
                                // shown, and missing ones leave blank answer and marks cells.
                                if (index < 6)
                                {
                                    ExamStudent currentStudentAnswer1 = null;
                                    
                                    // index is 1-based, so slot 3 reads block1[2] and needs at
                                    // least three entries.
                                    if (block1.Length >= index)
                                    {
                                        currentStudentAnswer1 = block1[index - 1];
                                    }
                                    
                                    if(currentStudentAnswer1 == null)
                                    {
                                        findFormTemplate = GenerateUtils.GetNewBorder("");

                                        Border emptyAnswerBorder = GenerateUtils.GetNewBorder("");
                                        dataTable.Children.Add(emptyAnswerBorder);
                                        Grid.SetRow(emptyAnswerBorder, row + 1);
                                        Grid.SetColumn(emptyAnswerBorder, index);

                                        // Block 1 gets an id from this student's own bonus answers
                                        // whenever there are one or two groups, so an empty first
                                        // slot here means both ids stayed Guid.Empty.
                                        if (index == 1)
                                        {
                                            skip = true;
                                        }
                                    }
                                    else
                                    {
                                        findFormTemplate = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(currentStudentAnswer1.answerNumber) ? "-" : GenerateUtils.Inc(currentStudentAnswer1.answerNumber));
                                        Border findFormTemplate2;
                                        if (!currentStudentAnswer1.isCorrect)
                                        {
                                            // As in the main table, the marks cell below a wrong
                                            // answer lists the correct answer numbers, and it
                                            // stays blank for a correct one.
                                            findFormTemplate2 = GenerateUtils.GetNewBorder(GetCorrectAnswerNumbers(currentStudentAnswer1));
                                        }
                                        else
                                        {
                                            findFormTemplate2 = GenerateUtils.GetNewBorder("");
                                        }
                                        dataTable.Children.Add(findFormTemplate2);
                                        Grid.SetRow(findFormTemplate2, row + 1);
                                        // The marks cell uses the same shift as the answer cell.
                                        // skip is true only when block 1 is empty, so in practice
                                        // only block 2 cells are moved, to index - 5.
                                        Grid.SetColumn(findFormTemplate2, skip ? index - 5 : index);
                                    }
                                }
                                else if (index > 5)
                                {
                                    ExamStudent currentStudentAnswer2 = null;
                                    // (index - 1) % 5 maps columns 6 to 10 onto block2[0] to
                                    // block2[4]. For example, column 8 gives 7 % 5 = 2. A
                                    // non-empty block 2 must therefore hold at least five answers,
                                    // or the access throws IndexOutOfRangeException.
                                    if (block2.Any())
                                    {
                                        currentStudentAnswer2 = block2[((index - 1) % 5)];
                                    }
                                    // An empty block 2 gives blank answer and marks cells in
                                    // columns 6 to 10.
                                    if (currentStudentAnswer2 == null)
                                    {
                                        findFormTemplate = GenerateUtils.GetNewBorder("");

                                        Border emptyAnswerBorder = GenerateUtils.GetNewBorder("");
                                        dataTable.Children.Add(emptyAnswerBorder);
                                        Grid.SetRow(emptyAnswerBorder, row + 1);
                                        Grid.SetColumn(emptyAnswerBorder, index);
                                    }
                                    else
                                    {
                                        findFormTemplate = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(currentStudentAnswer2.answerNumber) ? "-" : GenerateUtils.Inc(currentStudentAnswer2.answerNumber));

                                        Border findFormTemplate2;
                                        if (!currentStudentAnswer2.isCorrect)
                                        {
                                            findFormTemplate2 = GenerateUtils.GetNewBorder(GetCorrectAnswerNumbers(currentStudentAnswer2));
                                        }
                                        else
                                        {
                                            findFormTemplate2 = GenerateUtils.GetNewBorder("");
                                        }
                                        dataTable.Children.Add(findFormTemplate2);
                                        Grid.SetRow(findFormTemplate2, row + 1);
                                        Grid.SetColumn(findFormTemplate2, skip ? index - 5 : index);
                                    }
                                }
                                else
                                {
                                    findFormTemplate = GenerateUtils.GetNewBorder("");
                                    Border emptyAnswerBorder = GenerateUtils.GetNewBorder("");
                                    dataTable.Children.Add(emptyAnswerBorder);
                                    Grid.SetRow(emptyAnswerBorder, row);
                                    Grid.SetColumn(emptyAnswerBorder, index);
                                }
                                break;
                            }
                    }

                    // The marks row has no case, so its cells are filled with blanks here;
                    // answer-filled marks cells were already added while row 2 was being
                    // processed.
                    if (findFormTemplate == null)
                    {
                        findFormTemplate = GenerateUtils.GetNewBorder("");
                    }

                    dataTable.Children.Add(findFormTemplate);
                    Grid.SetRow(findFormTemplate, row);
                    // The shift applies to every cell placed after skip is set, including the row
                    // 2 cell that set it and all of row 3. For example, index 7 goes to column 2
                    // and index 2 goes to column 7. Row 1, already placed, keeps its 1 to 10
                    // order.
                    if (skip)
                    {
                        if (index > 5)
                        {
                            Grid.SetColumn(findFormTemplate, index - 5);
                        }
                        else
                        {
                            Grid.SetColumn(findFormTemplate, index + 5);
                        }
                    }
                    else
                    {
                        Grid.SetColumn(findFormTemplate, index);
                    }
                }
                // Restarts the column counter for the next row, as in the main table.
                index = 1;
            }

            Border borderText = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportAdditionalBlockQuestions", "Дополнительный блок вопросов"));
            ((TextBlock)borderText.Child).FontSize = 12;
            dataTable.Children.Add(borderText);
            Grid.SetColumn(borderText, 1);
            // The header spans only the ten answer columns, not the extra columns added for
            // metodik 2.
            Grid.SetColumnSpan(borderText, 10);

            Border borderQuestionText = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportNumberQuestion", "Номер вопроса"));
            ((TextBlock)borderQuestionText.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)borderQuestionText.Child).FontSize = 12;
            ((TextBlock)borderQuestionText.Child).HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            dataTable.Children.Add(borderQuestionText);
            Grid.SetRow(borderQuestionText, 1);

            Border borderAnswerText = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номер ответа"));
            ((TextBlock)borderAnswerText.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)borderAnswerText.Child).FontSize = 12;
            ((TextBlock)borderAnswerText.Child).HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            dataTable.Children.Add(borderAnswerText);
            Grid.SetRow(borderAnswerText, 2);

            Border borderMarkText = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            ((TextBlock)borderMarkText.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)borderMarkText.Child).FontSize = 12;
            ((TextBlock)borderMarkText.Child).HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            dataTable.Children.Add(borderMarkText);

            Grid.SetRow(borderMarkText, 3);

            Border borderTimeText = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportTimeExam", "Время решения"));
            ((TextBlock)borderTimeText.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)borderTimeText.Child).FontSize = 12;
            ((TextBlock)borderTimeText.Child).HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            dataTable.Children.Add(borderTimeText);

            Grid.SetRow(borderTimeText, 4);

            var timeText = "";
            // The bonus time stays blank when it is null or zero; otherwise it uses the same
            // hh:mm:ss format as the main table.
            if (examArchive.ElapsedBonusTime != null && examArchive.ElapsedBonusTime.Value.TotalSeconds > 0)
            {
                timeText = examArchive.ElapsedBonusTime.Value.ToString(@"hh\:mm\:ss");
            }
            Border borderTimeOrText = GenerateUtils.GetNewBorder(timeText);
            dataTable.Children.Add(borderTimeOrText);

            Grid.SetRow(borderTimeOrText, 4);
            Grid.SetColumn(borderTimeOrText, 1);
            Grid.SetColumnSpan(borderTimeOrText, 10);

            Border borderResultText = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportResultDoneOrUndone", "Результат  (сдал /не сдал)"));
            ((TextBlock)borderResultText.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)borderResultText.Child).FontSize = 12;
            ((TextBlock)borderResultText.Child).HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            dataTable.Children.Add(borderResultText);

            Grid.SetRow(borderResultText, 5);

            // The result row uses examArchive.Result directly, without the additional-block
            // wording used in the main table.
            var resultText = examArchive.Result ? Common.Language.Instance.Get("PrintForm.ReportDone", "Сдал") : Common.Language.Instance.Get("PrintForm.ReportUnDone", "Не сдал");
            if (!addBlockList.Any())
            {
                resultText = "";
            }
            Border borderResult = GenerateUtils.GetNewBorder(resultText);
            dataTable.Children.Add(borderResult);

            Grid.SetRow(borderResult, 5);
            Grid.SetColumn(borderResult, 1);
            Grid.SetColumnSpan(borderResult, 10);

            // As in the main table, the label column is fixed at 160; the grid is returned without
            // an outer border.
            dataTable.ColumnDefinitions[0].Width = new GridLength(160);
            return dataTable;
        }
    }
}
