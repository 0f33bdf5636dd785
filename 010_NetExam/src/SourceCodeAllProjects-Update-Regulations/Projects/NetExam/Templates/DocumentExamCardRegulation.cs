/*
 * Builds the WPF tables of a printed exam card for one student's archived exam: a main block of
 * numbered questions and an additional block of bonus questions. Each method loads its own
 * ExamStudent rows and question map through the services. From the bonus rows it collects the
 * distinct ticket ids. It then fills a grid whose column 0 holds captions and whose other columns
 * hold question numbers, the student's answers and, for wrong answers, the correct answer numbers.
 * The bonus ticket count links the two tables: it turns the main table's result into the
 * additional-block text, and with no bonus tickets the additional table is not built unless
 * _showAdditionalBlockAlways is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Templates
{
    /// <summary>
    /// Предоставляет карту экзамена формата Регламента с основным и дополнительным блоками вопросов.
    /// </summary>
    internal class DocumentExamCardRegulation : DocumentExamCardBase
    {
        /// <summary>
        /// Adds no state of its own; the archive entry, page size and template flag all go to
        /// DocumentExamCardBase.
        /// </summary>
        public DocumentExamCardRegulation(ExamArchiveEntry examArchive, double width, double height, bool isUsingTemplateTwo) : base(examArchive, width, height, isUsingTemplateTwo)
        {
        }

        /// <summary>
        /// Lays out a 6-row grid with cols+1 columns. Row 0 is a title across the whole width. Rows
        /// 1 to 3 hold, per question, its number, the given answer and the correct answers when
        /// wrong. Row 4 is elapsed time and row 5 the result. The grid is returned wrapped in a 0.5
        /// black border.
        /// </summary>
        protected override FrameworkElement GenerateExamCardMainTable(ExamArchiveEntry examArchive)
        {
            Grid resultGrid = new Grid();
            // Both id arrays have a single element, so the list holds this exam's rows for this
            // student only, main and bonus questions together.
            List<ExamStudent> examStudents = _examStudentsService.GetExamStudentsByExamIdsAndStudentIds(new[] { examArchive.ExamId }, new[] { examArchive.StudentId }).ToList();
            IDictionary<Guid, Question> questionsMap = _questionService.GetQuestionDictByExamStudents(examStudents);
            // Distinct TicketIds of the student's bonus rows. Here only the count matters, for the
            // result text in row 5: for example, five bonus rows from one ticket give a count of
            // 1.
            var additionalBlocksTicketIds = examStudents.Where(q => q.IsBonus && q.StudentId == examArchive.StudentId).Select(q => questionsMap[q.QuestionId].TicketId).Distinct().ToList();
            // Metodik 2 gives 25 questions and any other value gives 20. The count sets the grid
            // width and how many main questions row 2 looks up.
            int cols = examArchive.Exam.Metodik == 2 ? 25  : 20;

            // Creates rows 0 to 5. Each row has a minimum height of 25 so an empty row stays
            // visible.
            while (resultGrid.RowDefinitions.Count < 6)
            {
                resultGrid.RowDefinitions.Add(new RowDefinition() { MinHeight = 25});
            }
            // One caption column plus one column per question. The small MinWidth lets 20 or 25
            // question columns share the width left after the 160-wide caption column.
            while (resultGrid.ColumnDefinitions.Count < cols + 1)
            {
                resultGrid.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 5.0 });
            }
            int index = 1;
            // Rows 1 to 3 are filled cell by cell. Row 3 gets no branch of its own: its cells come
            // from the row-2 pass, plus an empty cell added when the loop reaches row 3.
            for (int row = 1; row < 4; ++row)
            {
                // index is both the question column and the 1-based question number; column 0 is
                // kept for captions.
                for (index = 1; index <= cols; ++index)
                {
                    Border sampleBorder = null;
                    if (row == 1)
                    {
                        sampleBorder = GenerateUtils.GetNewBorder(index.ToString(CultureInfo.InvariantCulture));
                    }
                    if (row == 2)
                    {
                        // Column index shows the main question whose OriginalNum is index - 1:
                        // column 1 takes OriginalNum 0 and column 20 takes OriginalNum 19. First
                        // throws if any number from 0 to cols - 1 has no non-bonus row, so every
                        // main question must exist.
                        ExamStudent examStudent = examStudents.First(s => !s.IsBonus && questionsMap[s.QuestionId].OriginalNum == index - 1 && s.StudentId == examArchive.StudentId);
                        // An empty AnswerNumber prints "-"; otherwise the value goes through Inc()
                        // before it is shown.
                        sampleBorder = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(examStudent.AnswerNumber) ? "-" : examStudent.AnswerNumber.Inc());
                        // For a wrong answer, the cell one row down (the examiner marks row) lists
                        // every correct answer's OrdinalNumber + 1, joined with commas: correct
                        // ordinals 0 and 2 print "1,3". A correct answer leaves that cell empty.
                        if (!examStudent.IsCorrect)
                        {
                            Border sampleBorder2 = GenerateUtils.GetNewBorder(string.Join(",",
                                _answerService.GetCorrectAnswerByQuestion(examStudent.QuestionId)
                                    .Select(a => (a.OrdinalNumber + 1).ToString(CultureInfo.InvariantCulture)).ToArray()));// Номер ответа
                            resultGrid.Children.Add(sampleBorder2);
                            Grid.SetRow(sampleBorder2, row + 1);
                            Grid.SetColumn(sampleBorder2, index);
                        }
                        else
                        {
                            Border sampleBorder2 = GenerateUtils.GetNewBorder("");
                            resultGrid.Children.Add(sampleBorder2);
                            Grid.SetRow(sampleBorder2, row + 1);
                            Grid.SetColumn(sampleBorder2, index);
                        }
                    }
                    // Rows 1 and 2 always set sampleBorder, so this fallback only gives row 3 its
                    // empty bordered cells.
                    if (sampleBorder == null)
                    {
                        sampleBorder = GenerateUtils.GetNewBorder("");
                    }
                    resultGrid.Children.Add(sampleBorder);
                    Grid.SetRow(sampleBorder, row);
                    Grid.SetColumn(sampleBorder, index);
                }
            }
            // No row is set, so the title stays in row 0. It spans cols + 1 columns, over the
            // caption column as well.
            Border border = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportMainBlockQuestions", "Основной блок вопросов")); ((TextBlock)border.Child).FontSize = 12.0;
            resultGrid.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetColumnSpan(border, cols + 1);
            // Captions go in the default column 0, rows 1 to 5, left-aligned with a 5-unit margin
            // so they read as labels rather than centred cell values.
            border = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportNumberQuestion", "Номер вопроса"));
            ((TextBlock)border.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)border.Child).FontSize = 12.0;
            ((TextBlock)border.Child).HorizontalAlignment = HorizontalAlignment.Left;
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 1);
            border = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номер ответа"));
            ((TextBlock)border.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)border.Child).FontSize = 12.0;
            ((TextBlock)border.Child).HorizontalAlignment = HorizontalAlignment.Left;
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 2);
            border = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            ((TextBlock)border.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)border.Child).FontSize = 12.0;
            ((TextBlock)border.Child).HorizontalAlignment = HorizontalAlignment.Left;
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 3);
            border = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportTimeExam", "Время решения"));
            ((TextBlock)border.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)border.Child).FontSize = 12.0;
            ((TextBlock)border.Child).HorizontalAlignment = HorizontalAlignment.Left;
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 4);
            // The hh specifier prints the TimeSpan's Hours component (0 to 23) and drops whole
            // days. For example, 1 h 5 min 9 s prints 01:05:09, spread across all question
            // columns.
            var elapsedTime = examArchive.ElapsedTime;
            border = GenerateUtils.GetNewBorder(elapsedTime.ToString(@"hh\:mm\:ss"));
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 4);
            Grid.SetColumn(border, 1);
            Grid.SetColumnSpan(border, cols);
            border = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportDoneOrUndoneOrAdditionalBlock", "Результат  (сдал /не сдал/ дополнительный блок)"));
            ((TextBlock)border.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)border.Child).FontSize = 12.0;
            ((TextBlock)border.Child).HorizontalAlignment = HorizontalAlignment.Left;
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 5);
            // Pass or fail comes from _examService.ExamIsCorrect for this exam and student. Any
            // bonus ticket replaces it with the additional-block text, so a student with bonus
            // questions never sees pass or fail in the main table.
            string resultString = _examService.ExamIsCorrect(examArchive.Exam, examArchive.Student, 1) ? Common.Language.Instance.Get("PrintForm.ReportDone", "сдал") : Common.Language.Instance.Get("PrintForm.ReportUnDone", "не сдал");
            if (additionalBlocksTicketIds.Count > 0)
            {
                resultString = Common.Language.Instance.Get("PrintForm.ReportAdditionalBlock", "дополнительный блок");
            }
            border = GenerateUtils.GetNewBorder(resultString);
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 5);
            Grid.SetColumn(border, 1);
            Grid.SetColumnSpan(border, cols);

            // Set after every column exists. The caption column is fixed at 160, and the question
            // columns keep their default star width, so they share the rest equally.
            resultGrid.ColumnDefinitions[0].Width = new GridLength(160.0);

            return new Border { Child = resultGrid, BorderThickness = new Thickness(0.5), BorderBrush = Brushes.Black };
        }

        /// <summary>
        /// Builds the bonus table with ten answer slots in columns 1 to 10: slots 1 to 5 for the
        /// first bonus ticket, 6 to 10 for the second. Row layout and captions match the main
        /// table. Returns null when there are no bonus tickets unless _showAdditionalBlockAlways is
        /// set.
        /// </summary>
        protected override FrameworkElement GenerateExamCardAdditionalTable(ExamArchiveEntry examArchive)
        {
            List<ExamStudent> examStudents = _examStudentsService.GetExamStudentsByExamIdsAndStudentIds(new[] { examArchive.ExamId }, new[] { examArchive.StudentId }).ToList();
            IDictionary<Guid, Question> questionsMap = _questionService.GetQuestionDictByExamStudents(examStudents);
            var additionalBlocksTicketIds = examStudents.Where(q => q.IsBonus && q.StudentId == examArchive.StudentId).Select(q => questionsMap[q.QuestionId].TicketId).Distinct().ToList();
            // Returning null means no additional table is produced for a student without bonus
            // questions. With _showAdditionalBlockAlways the table is built anyway, with empty
            // answer cells.
            if (!_showAdditionalBlockAlways && additionalBlocksTicketIds.Count == 0)
                return null;
            Grid resultGrid = new Grid();

            // Both ids start as Guid.Empty. With one ticket only block1 gets a real id; with none
            // or more than two, neither does. A ticket id without a value also leaves its id
            // Empty, and then the filters below match only questions whose TicketId equals
            // Guid.Empty.
            Guid block1TicketId = Guid.Empty;// На случай если дополнительный блок только один
            Guid block2TicketId = Guid.Empty;
            // Here cols only decides how many column definitions exist. Cells are placed only in
            // columns 0 to 10; the remaining columns keep MinWidth 29.1 and stay empty.
            int cols = examArchive.Exam.Metodik == 2 ? 25 : 20;

            if (additionalBlocksTicketIds.Count == 2)
            {
                if (additionalBlocksTicketIds[0].HasValue)
                    block1TicketId = additionalBlocksTicketIds[0].Value;
                if (additionalBlocksTicketIds[1].HasValue)
                    block2TicketId = additionalBlocksTicketIds[1].Value;
            }
            else if (additionalBlocksTicketIds.Count == 1)
            {
                if (additionalBlocksTicketIds[0].HasValue)
                    block1TicketId = additionalBlocksTicketIds[0].Value;
            }

            while (resultGrid.RowDefinitions.Count < 6)
            {
                resultGrid.RowDefinitions.Add(new RowDefinition() { MinHeight = 25 });
            }
            while (resultGrid.ColumnDefinitions.Count < cols + 1)
            {
                resultGrid.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 29.1});
            }
            // Each block's rows are ordered by OriginalNum, so array position i is shown in slot i
            // + 1 of that block.
            var block1 = examStudents.Where(s => s.IsBonus && questionsMap[s.QuestionId].TicketId == block1TicketId &&
                                                   s.StudentId == examArchive.StudentId
            ).OrderBy(o => questionsMap[o.QuestionId].OriginalNum).ToArray();
            var block2 = examStudents.Where(s => s.IsBonus && questionsMap[s.QuestionId].TicketId == block2TicketId
                                                   && s.StudentId == examArchive.StudentId
            ).OrderBy(o => questionsMap[o.QuestionId].OriginalNum).ToArray();
            // The counters are declared outside the loops: questionNumInBlock is reset by hand
            // after each row. isTwoBlocks, once set during row 2, stays true while row 3 is
            // placed.
            int questionNumInBlock = 1;
            int row = 1;
            bool isTwoBlocks = false;
            for (; row < 4; ++row)
            {
                // Slots 1 to 5 read block1 and slots 6 to 10 read block2; row 1 just numbers the
                // slots 1 to 10.
                for (; questionNumInBlock <= 10; ++questionNumInBlock)
                {
                    Border sampleBorder = null;

                    if (row == 1)
                    {
                        sampleBorder = GenerateUtils.GetNewBorder(questionNumInBlock.ToString(CultureInfo.InvariantCulture));
                    }
                    else if (row == 2)
                    {
                        // Slot q takes block1[q - 1] only when block1 has at least q rows. For
                        // example, a block1 of 3 rows fills slots 1 to 3 and leaves slots 4 and 5
                        // empty.
                        if (questionNumInBlock < 6)// answer
                        {
                            ExamStudent examStudent = block1.Length >= questionNumInBlock ? block1[questionNumInBlock - 1] : null;
                            if (examStudent == null)
                            {
                                sampleBorder = GenerateUtils.GetNewBorder("");
                                var sampleBorder2 = GenerateUtils.GetNewBorder("");
                                resultGrid.Children.Add(sampleBorder2);
                                Grid.SetRow(sampleBorder2, row + 1);
                                Grid.SetColumn(sampleBorder2, questionNumInBlock);
                                // isTwoBlocks turns true only when block1 has no row for slot 1,
                                // which means block1 is empty. From then on the row-2 cells of the
                                // two blocks swap places, so block2's answers show in columns 1 to
                                // 5. The empty row-3 cell just added keeps the unswapped column q.
                                if (questionNumInBlock == 1)
                                {
                                    isTwoBlocks = true;
                                }
                            }
                            else
                            {
                                sampleBorder = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(examStudent.AnswerNumber) ? "-" : examStudent.AnswerNumber.Inc());
                                if (!examStudent.IsCorrect) // Номер правильных ответов
                                {
                                    Border sampleBorder2 = GenerateUtils.GetNewBorder(string.Join(",",
                                        _answerService.GetCorrectAnswerByQuestion(examStudent.QuestionId)
                                            .Select(
                                                a => (a.OrdinalNumber + 1).ToString(CultureInfo.InvariantCulture))
                                            .ToArray())); // Номер ответа
                                    resultGrid.Children.Add(sampleBorder2);
                                    Grid.SetRow(sampleBorder2, row + 1);
                                    // This branch runs only when block1 has rows, so isTwoBlocks
                                    // is false here and the correct answers land under slot q.
                                    Grid.SetColumn(sampleBorder2, isTwoBlocks ? questionNumInBlock - 5 : questionNumInBlock);
                                }
                                else
                                {
                                    Border sampleBorder2 = GenerateUtils.GetNewBorder("");// Номер ответа
                                    resultGrid.Children.Add(sampleBorder2);
                                    Grid.SetRow(sampleBorder2, row + 1);
                                    Grid.SetColumn(sampleBorder2, isTwoBlocks ? questionNumInBlock - 5 : questionNumInBlock);
                                }
                            }
                        }
                        else if (questionNumInBlock > 5) // answer
                        {
                            // (q - 1) % 5 maps slots 6 to 10 onto block2 indices 0 to 4: slot 8
                            // reads block2[2]. An empty block2 leaves both cells of the slot
                            // blank.
                            ExamStudent examStudent = block2.Any() ? block2[(questionNumInBlock - 1) % 5] : null;
                            if (examStudent == null)
                            {
                                sampleBorder = GenerateUtils.GetNewBorder("");
                                var sampleBorder2 = GenerateUtils.GetNewBorder("");
                                resultGrid.Children.Add(sampleBorder2);
                                Grid.SetRow(sampleBorder2, row + 1);
                                // A blank block2 slot puts its empty row-3 cell at the unswapped
                                // column q.
                                Grid.SetColumn(sampleBorder2, questionNumInBlock);
                            }
                            else
                            {
                                sampleBorder = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(examStudent.AnswerNumber) ? "-" : examStudent.AnswerNumber.Inc());
                                if (!examStudent.IsCorrect) // Номер правильных ответов
                                {
                                    Border sampleBorder2 = GenerateUtils.GetNewBorder(string.Join(",",
                                        _answerService.GetCorrectAnswerByQuestion(examStudent.QuestionId)
                                            .Select(
                                                a => (a.OrdinalNumber + 1).ToString(CultureInfo.InvariantCulture))
                                            .ToArray())); // Номер ответа
                                    resultGrid.Children.Add(sampleBorder2);
                                    Grid.SetRow(sampleBorder2, row + 1);
                                    // When the blocks are swapped, the correct answers follow the
                                    // swapped answer cell. For example, slot 8 writes into column
                                    // 3 of the marks row, under its own answer.
                                    Grid.SetColumn(sampleBorder2, isTwoBlocks ? questionNumInBlock - 5 : questionNumInBlock);
                                }
                                else
                                {
                                    Border sampleBorder2 = GenerateUtils.GetNewBorder("");// Номер ответа
                                    resultGrid.Children.Add(sampleBorder2);
                                    Grid.SetRow(sampleBorder2, row + 1);
                                    Grid.SetColumn(sampleBorder2, isTwoBlocks ? questionNumInBlock - 5 : questionNumInBlock);
                                }
                            }
                        }
                        else
                        {
                            sampleBorder = GenerateUtils.GetNewBorder("");
                            var sampleBorder2 = GenerateUtils.GetNewBorder("");
                            resultGrid.Children.Add(sampleBorder2);
                            Grid.SetRow(sampleBorder2, row);
                            Grid.SetColumn(sampleBorder2, questionNumInBlock);
                        }
                    }
                    // Rows 1 and 2 always set sampleBorder here, so only row 3 receives this empty
                    // cell.
                    if (sampleBorder == null)
                    {
                        sampleBorder = GenerateUtils.GetNewBorder("");
                    }
                    resultGrid.Children.Add(sampleBorder);
                    // With isTwoBlocks set, slot 7 goes to column 2 and slot 2 to column 7;
                    // otherwise each slot sits in the column of the same number. Row 1 was placed
                    // before the flag can turn true, so the numbers 1 to 10 are never swapped.
                    Grid.SetRow(sampleBorder, row); if (isTwoBlocks)
                    {
                        if (questionNumInBlock > 5)
                            Grid.SetColumn(sampleBorder, questionNumInBlock - 5);
                        else
                            Grid.SetColumn(sampleBorder, questionNumInBlock + 5);
                    }
                    else
                    {
                        Grid.SetColumn(sampleBorder, questionNumInBlock);
                    }
                }
                // Resets the slot counter so the next row starts again at slot 1.
                questionNumInBlock = 1;
            }

            // The title spans 11 columns, the caption column plus the ten slots, whatever cols is.
            Border border = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportAdditionalBlockQuestions", "Дополнительный блок вопросов")); ((TextBlock)border.Child).FontSize = 12.0;
            resultGrid.Children.Add(border);
            Grid.SetColumn(border, 0);
            Grid.SetColumnSpan(border, 11);
            border = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportNumberQuestion", "Номер вопроса"));
            ((TextBlock)border.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)border.Child).FontSize = 12.0;
            ((TextBlock)border.Child).HorizontalAlignment = HorizontalAlignment.Left;
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 1);
            border = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номер ответа"));
            ((TextBlock)border.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)border.Child).FontSize = 12.0;
            ((TextBlock)border.Child).HorizontalAlignment = HorizontalAlignment.Left;
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 2);
            border = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            ((TextBlock)border.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)border.Child).FontSize = 12.0;
            ((TextBlock)border.Child).HorizontalAlignment = HorizontalAlignment.Left;
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 3);
            border = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportTimeExam", "Время решения"));
            ((TextBlock)border.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)border.Child).FontSize = 12.0;
            ((TextBlock)border.Child).HorizontalAlignment = HorizontalAlignment.Left;
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 4);

            // Bonus time is shown only when ElapsedBonusTime has a value above zero seconds; null
            // or zero leave the cell blank. It uses the same hh\:mm\:ss format as the main table.
            border = GenerateUtils.GetNewBorder(examArchive.ElapsedBonusTime != null &&
                                                examArchive.ElapsedBonusTime.Value.TotalSeconds > 0
                ? examArchive.ElapsedBonusTime.Value.ToString(@"hh\:mm\:ss") : "");
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 4);
            Grid.SetColumn(border, 1);
            Grid.SetColumnSpan(border, 10);
            border = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportResultDoneOrUndone", "Результат  (сдал /не сдал)"));
            ((TextBlock)border.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)border.Child).FontSize = 12.0;
            ((TextBlock)border.Child).HorizontalAlignment = HorizontalAlignment.Left;
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 5);

            // Uses the same ExamIsCorrect check as the main table. The text is cleared when there
            // are no bonus tickets, which only happens here when _showAdditionalBlockAlways forced
            // the table.
            string resultString = _examService.ExamIsCorrect(examArchive.Exam, examArchive.Student, 1) ? Common.Language.Instance.Get("PrintForm.ReportDone", "сдал") : Common.Language.Instance.Get("PrintForm.ReportUnDone", "не сдал");
            if (!additionalBlocksTicketIds.Any())
                resultString = "";

            border = GenerateUtils.GetNewBorder(resultString);
            resultGrid.Children.Add(border);
            Grid.SetRow(border, 5);
            Grid.SetColumn(border, 1);
            Grid.SetColumnSpan(border, 10);

            resultGrid.ColumnDefinitions[0].Width = new GridLength(160.0);

            // The grid is returned as it is, with no surrounding Border like the one the main
            // table gets.
            return resultGrid;
        }
    }
}
