/*
 * Builds the printed exam card for one student as WPF grids. The main page has one column per
 * main-block question. When the student received bonus questions, a second page covers the
 * additional blocks. Both methods read the student's answer records for the exam, map each record
 * to its question through a question dictionary, and use that question's original number or ticket
 * to choose a column. Each grid has a fixed label column followed by question columns, with rows
 * for question number, given answer, correct answers for wrong replies, elapsed time and result.
 * Labels come from Language with Russian fallbacks, and services from the base class supply
 * tickets, correct answers and the pass check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;

namespace Dorleria.NetExam.Templates {
    /// <summary>
    /// Шаблон экзаменационного билета
    /// </summary>
    internal class DocumentExamCardUserTemplate : DocumentExamCardBase
    {
        /// <summary>
        /// Конструктор шаблона экзаменационного билета
        /// </summary>
        /// <param name="examArchive"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public DocumentExamCardUserTemplate(ExamArchiveEntry examArchive, double width, double height) : base(examArchive, width, height, true)
        {
            
        }

        /// <summary>
        ///     Сгенерировать страницу экзаменационного билета
        /// </summary>
        /// <param name="examArchive"></param>
        /// <returns></returns>
        protected override FrameworkElement GenerateExamCardMainTable(ExamArchiveEntry examArchive)
        {

            // The grid has six rows: a header, question numbers, given answers, correct answers
            // for wrong replies (labelled as examiner marks), time and result. Column 0 holds the
            // labels, and columns 1 to 20 hold one question each.
            var mainTable = new Grid();
            // Every answer record of this student for this exam, bonus and main alike. The list is
            // materialised because it is enumerated several times below.
            var examStudentArchives = _examStudentsService.GetExamStudentsByExamIdsAndStudentIds(new[] { examArchive.ExamId },new[] { examArchive.StudentId }).ToList();
            // Keyed by question id. Every record's QuestionId is looked up here, so each record
            // needs an entry.
            var questionDict = _questionService.GetQuestionDictByExamStudents(examStudentArchives);
            // Distinct tickets of the bonus records. Only the count matters on this page: any
            // bonus record replaces the pass result with the additional block text.
            var ticketIds = examStudentArchives
                .Where(q => q.IsBonus && q.StudentId == examArchive.StudentId)
                .Select(q => questionDict[q.QuestionId].TicketId)
                .Distinct().ToList();
            var questionColumnCount = 20;

            // Creates six rows with minimum height 25 and 21 columns (label plus 20 questions)
            // with minimum width 5. Cells are placed by index, so the definitions must exist
            // before any cell is added.
            while (mainTable.RowDefinitions.Count < 6)
                mainTable.RowDefinitions.Add(new RowDefinition() { MinHeight = 25 });

            while (mainTable.ColumnDefinitions.Count < questionColumnCount + 1)
                mainTable.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 5 });

            var index = 1;
            var rowIdx = 1;

            // Rows 1 to 3 are filled column by column. Row 3 cells are added while handling row 2,
            // because they depend on the same answer record.
            for (rowIdx = 1; rowIdx < 4; rowIdx++)
            {
                for (index = 1; index <= questionColumnCount; index++)
                {
                    Border b = null;
                    if (rowIdx == 1) //номер вопроса
                    {
                        // Question numbers are printed 1-based using invariant culture, so column
                        // 1 shows 1.
                        b = GenerateUtils.GetNewBorder(index.ToString(CultureInfo.InvariantCulture));
                    }

                    if (rowIdx == 2) //номер ответа, на который ответил экзаменуемый
                    {
                        // Column index shows the main-block record whose question has OriginalNum
                        // index - 1; for example, column 5 shows OriginalNum 4. First throws when
                        // no such record exists, so the main block must cover original numbers 0
                        // to 19.
                        var examStudenArchive = examStudentArchives.First(s => (!s.IsBonus) && questionDict[s.QuestionId].OriginalNum == (index - 1) && s.StudentId == examArchive.StudentId);
                        // An empty answer number prints a dash. Otherwise the stored value goes
                        // through GenerateUtils.Inc before display.
                        b = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(examStudenArchive.AnswerNumber)
                            ? "-"
                            : GenerateUtils.Inc(examStudenArchive.AnswerNumber));
                        if (!examStudenArchive.IsCorrect)
                        {
                            // For a wrong answer, the correct options are listed 1-based and
                            // comma-separated: ordinal numbers 0 and 2 print as 1,3. The cell goes
                            // one row down, under the given answer.
                            var correctAnswersByQuestion = _answerService.GetCorrectAnswerByQuestion(examStudenArchive.QuestionId);

                            var answerBorder = GenerateUtils.GetNewBorder(
                                string.Join(",", correctAnswersByQuestion.Select(a => (a.OrdinalNumber + 1).ToString(CultureInfo.InvariantCulture)).ToArray()));
                            mainTable.Children.Add(answerBorder);
                            Grid.SetRow(answerBorder, rowIdx + 1);
                            Grid.SetColumn(answerBorder, index);

                        }
                        else
                        {
                            // A correct answer still gets an empty bordered cell in row 3, so
                            // every column has a frame there.
                            var answerBorder = GenerateUtils.GetNewBorder("");
                            mainTable.Children.Add(answerBorder);
                            Grid.SetRow(answerBorder, rowIdx + 1);
                            Grid.SetColumn(answerBorder, index);
                        }
                    }

                    // Only row 3 arrives here with b still null. Its empty cell shares the slot
                    // already taken by the border added during row 2.
                    if (b == null)
                        b = GenerateUtils.GetNewBorder("");

                    mainTable.Children.Add(b);
                    Grid.SetRow(b, rowIdx);
                    Grid.SetColumn(b, index);
                }
            }
            //Номер билета
            Border mainBorder = GenerateUtils.GetNewBorder(
                $"{Language.Instance.Get("PrintForm.ReportBiletNumber", "Билет №")} {_ticketService.ExtractTicketName(examArchive.Exam, examArchive.Student, 1, examArchive.Exam.Metodik == 2)}");
            ((TextBlock)mainBorder.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)mainBorder.Child).FontSize = 12;
            ((TextBlock)mainBorder.Child).HorizontalAlignment = HorizontalAlignment.Left;
            // No row or column is set, so the ticket number sits at row 0, column 0 by default.
            mainTable.Children.Add(mainBorder);

            //Надпись "Основной блок вопросов"
            mainBorder = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportMainBlockQuestions", "Основной блок вопросов"));
            ((TextBlock)mainBorder.Child).FontSize = 12;
            // Spans all 20 question columns of the header row, next to the ticket number.
            mainTable.Children.Add(mainBorder);
            Grid.SetColumn(mainBorder, 1);
            Grid.SetColumnSpan(mainBorder, questionColumnCount);

            //Номер вопроса
            mainBorder = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberQuestion", "Номер вопроса"));
            ((TextBlock)mainBorder.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)mainBorder.Child).FontSize = 12;
            ((TextBlock)mainBorder.Child).HorizontalAlignment = HorizontalAlignment.Left;
            mainTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 1);

            // "Номер ответа"
            mainBorder = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номер ответа"));
            ((TextBlock)mainBorder.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)mainBorder.Child).FontSize = 12;
            ((TextBlock)mainBorder.Child).HorizontalAlignment = HorizontalAlignment.Left;
            mainTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 2);

            // "Отметки экзаменатора"
            mainBorder = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            ((TextBlock)mainBorder.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)mainBorder.Child).FontSize = 12;
            ((TextBlock)mainBorder.Child).HorizontalAlignment = HorizontalAlignment.Left;
            mainTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 3);

            // "Время решения"
            mainBorder = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportTimeExam", "Время решения"));
            ((TextBlock)mainBorder.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)mainBorder.Child).FontSize = 12;
            ((TextBlock)mainBorder.Child).HorizontalAlignment = HorizontalAlignment.Left;
            mainTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 4);

            var time = examArchive.ElapsedTime;
            // Formats elapsed time as two-digit hours, minutes and seconds; for example, 1 h 5 min
            // 9 s prints 01:05:09. The cell spans all question columns.
            mainBorder = GenerateUtils.GetNewBorder($@"{time:hh\:mm\:ss}");
            mainTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 4);
            Grid.SetColumn(mainBorder, 1);
            Grid.SetColumnSpan(mainBorder, questionColumnCount);
            // "Результат  (сдал /не сдал/ дополнительный блок)"
            mainBorder = GenerateUtils.GetNewBorder(
                Language.Instance.Get("PrintForm.ReportDoneOrUndoneOrAdditionalBlock",
                "Результат  (сдал /не сдал/ дополнительный блок)"));
            ((TextBlock)mainBorder.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)mainBorder.Child).FontSize = 12;
            ((TextBlock)mainBorder.Child).HorizontalAlignment = HorizontalAlignment.Left;
            mainTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 5);
            // Значение "Результат"
            var resultText = _examService.ExamIsCorrect(examArchive.Exam, examArchive.Student, 1) ? Language.Instance.Get("PrintForm.ReportDone", "сдал") : Language.Instance.Get("PrintForm.ReportUnDone", "не сдал");
            // The pass result comes from the exam service, but any bonus ticket overrides it with
            // the additional block text. The bonus outcome is shown on the second page.
            if (ticketIds.Count > 0)
            {
                resultText = Language.Instance.Get("PrintForm.ReportAdditionalBlock", "дополнительный блок");
            }
            mainBorder = GenerateUtils.GetNewBorder(resultText);
            mainTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 5);
            Grid.SetColumn(mainBorder, 1);
            Grid.SetColumnSpan(mainBorder, questionColumnCount);

            // Only the label column gets a fixed width of 160. The question columns keep their
            // default width, bounded below by their minimum.
            mainTable.ColumnDefinitions[0].Width = new GridLength(160);
            // The main grid is wrapped in a thin black border. The additional page returns its
            // grid without such a wrapper.
            var result = new Border
            {
                Child = mainTable,
                BorderThickness = new Thickness(0.5),
                BorderBrush = Brushes.Black
            };
            return result;
        }

        /// <summary>
        ///     Сгенерировать страницу дополнительного экзаменационного билета
        /// </summary>
        /// <param name="examArchive"></param>
        /// <returns></returns>
        protected override FrameworkElement GenerateExamCardAdditionalTable(ExamArchiveEntry examArchive)
        {
            // Вторая страница: дополнительные блоки (могут быть иметь один или два блока)
            var examStudentArchives = _examStudentsService.GetExamStudentsByExamIdsAndStudentIds(new[] { examArchive.ExamId },new[] { examArchive.StudentId }).ToList();

            // Without any bonus record there is no second page, and the caller receives null.
            if (!examStudentArchives.Any(q => q.IsBonus && q.StudentId == examArchive.StudentId))
                return null;

            // Ticket ids come from the bonus records in order of first appearance, with duplicates
            // removed. The first becomes block 1 and the second becomes block 2.
            var questionsMap = _questionService.GetQuestionDictByExamStudents(examStudentArchives);
            //Выбираем билет
            var ticketIds = examStudentArchives
                .Where(q => q.IsBonus && q.StudentId == examArchive.StudentId)
                .Select(q => questionsMap[q.QuestionId].TicketId)
                .Distinct()
                .ToList();

            var bonusTable = new Grid();
            // Guid.Empty marks a block without a ticket. Such a block prints as ___ in the ticket
            // line and selects no records below.
            Guid block1TicketId = Guid.Empty;
            Guid block2TicketId = Guid.Empty;
            // The column count depends on Metodik (2 gives 25, otherwise 20). Only columns 1 to 10
            // receive cells and labels below, so the remaining columns just reserve width.
            var questionColumnCount = examArchive.Exam.Metodik == 2 ? 25 : 20;

            // Two tickets fill both blocks and one ticket fills only block 1. With more than two
            // tickets, or a null ticket id, the block keeps Guid.Empty.
            if (ticketIds.Count == 2)
            {
                if (ticketIds[0] != null)
                    block1TicketId = ticketIds[0].Value;
                if (ticketIds[1] != null)
                    block2TicketId = ticketIds[1].Value;
            }
            else if (ticketIds.Count == 1)
            {
                if (ticketIds[0] != null)
                    block1TicketId = ticketIds[0].Value;
            }

            while (bonusTable.RowDefinitions.Count < 6)
                bonusTable.RowDefinitions.Add(new RowDefinition() { MinHeight = 25 });

            // Creates the label column plus questionColumnCount columns, each with a minimum width
            // of 29.1.
            while (bonusTable.ColumnDefinitions.Count < questionColumnCount + 1)
                bonusTable.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 29.1 });
            // Bonus records of block 1, sorted by the question's original number. Position i in
            // the array is therefore the (i+1)-th question of that block.
            var examArchives =
                examStudentArchives
                    .Where(s =>
                        s.IsBonus && (questionsMap[s.QuestionId].TicketId == block1TicketId && s.StudentId == examArchive.StudentId))
                    .OrderBy(o => questionsMap[o.QuestionId].OriginalNum).ToArray();

            // Same selection and ordering for block 2, read by columns 6 to 10.
            var examArchives2 =
                examStudentArchives
                    .Where(s =>
                        s.IsBonus && (questionsMap[s.QuestionId].TicketId == block2TicketId && s.StudentId == examArchive.StudentId))
                    .OrderBy(o => questionsMap[o.QuestionId].OriginalNum).ToArray();

            var index = 1;
            var rowIdx = 1;
            // shift is set when block 1 has no records. From then on, the cells of rows 2 and 3
            // swap halves, so block 2 answers appear in columns 1 to 5.
            var shift = false;

            for (rowIdx = 1; rowIdx < 4; rowIdx++)
            {
                // The page has ten question columns: 1 to 5 for block 1 and 6 to 10 for block 2.
                // Row 1 is drawn before shift can change, so question numbers stay 1 to 10 in
                // order.
                for (index = 1; index <= 10; index++)
                {
                    Border b = null;
                    if (rowIdx == 1) //номер вопроса
                    {
                        b = GenerateUtils.GetNewBorder(index.ToString(CultureInfo.InvariantCulture));
                    }
                    else if (rowIdx == 2) //номер ответа, на который ответил экзаменуемый
                    {
                        // Columns 1 to 5 read block 1 by position, guarded by the array length. A
                        // block with three records therefore leaves columns 4 and 5 blank.
                        if (index < 6)
                        {
                            Dorleria.NetExam.DB.Entities.ExamStudent examStudenArchive = null;
                            if (examArchives.Length >= index)
                                examStudenArchive = examArchives[index - 1];

                            if (examStudenArchive != null)
                            {
                                b = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(examStudenArchive.AnswerNumber)
                                    ? "-"
                                    : GenerateUtils.Inc(examStudenArchive.AnswerNumber));
                                if (!examStudenArchive.IsCorrect)
                                {
                                    var correctAnswersByQuestion =
                                        _answerService.GetCorrectAnswerByQuestion(examStudenArchive.QuestionId);

                                    var answerBorder = GenerateUtils.GetNewBorder(
                                        string.Join(",",
                                            correctAnswersByQuestion.Select(a => (a.OrdinalNumber + 1).ToString(CultureInfo.InvariantCulture)).ToArray()));
                                    bonusTable.Children.Add(answerBorder);
                                    Grid.SetRow(answerBorder, rowIdx + 1);
                                    // This path needs a block 1 record, and shift is only set when
                                    // block 1 is empty, so the column here equals index.
                                    Grid.SetColumn(answerBorder, shift ? index - 5 : index);
                                }
                                else
                                {
                                    var answerBorder = GenerateUtils.GetNewBorder(
                                        "");
                                    bonusTable.Children.Add(answerBorder);
                                    Grid.SetRow(answerBorder, rowIdx + 1);
                                    Grid.SetColumn(answerBorder, shift ? index - 5 : index);
                                }
                            }
                            else
                            {
                                b = GenerateUtils.GetNewBorder(
                                    "");
                                var answerBorder = GenerateUtils.GetNewBorder(
                                    "");
                                bonusTable.Children.Add(answerBorder);
                                Grid.SetRow(answerBorder, rowIdx + 1);
                                Grid.SetColumn(answerBorder, index);
                                // An empty block 1 is detected at its first column. Setting shift
                                // here also moves this row-2 cell, because placement happens after
                                // the branch.
                                if (index == 1)
                                {
                                    shift = true;
                                }
                            }
                        }
                        else if (index > 5)
                        {
                            Dorleria.NetExam.DB.Entities.ExamStudent examStudenArchive = null;
                            // Columns 6 to 10 map to positions 0 to 4 of block 2: (index - 1) % 5
                            // turns 6 into 0 and 10 into 4. There is no length check, so a
                            // non-empty block 2 needs at least five records.
                            if (examArchives2.Any())
                                examStudenArchive = examArchives2[(index - 1) % 5];
                            if (examStudenArchive == null)
                            {
                                b = GenerateUtils.GetNewBorder(
                                    "");
                                var answerBorder = GenerateUtils.GetNewBorder(
                                    "");
                                bonusTable.Children.Add(answerBorder);
                                Grid.SetRow(answerBorder, rowIdx + 1);
                                // This empty row-3 cell is placed at index even when shift is set.
                                Grid.SetColumn(answerBorder, index);
                            }
                            else
                            {
                                b = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(examStudenArchive.AnswerNumber)
                                    ? "-"
                                    : GenerateUtils.Inc(examStudenArchive.AnswerNumber));
                                if (!examStudenArchive.IsCorrect)
                                {
                                    var correctAnswersByQuestion =
                                        _answerService.GetCorrectAnswerByQuestion(examStudenArchive.QuestionId);

                                    var answerBorder = GenerateUtils.GetNewBorder(
                                        string.Join(",",
                                            correctAnswersByQuestion.Select(a => (a.OrdinalNumber + 1).ToString(CultureInfo.InvariantCulture)).ToArray()));
                                    bonusTable.Children.Add(answerBorder);
                                    Grid.SetRow(answerBorder, rowIdx + 1);
                                    // With shift set, block 2 correct answers move to columns 1 to
                                    // 5 (index - 5), under the mirrored given answers.
                                    Grid.SetColumn(answerBorder, shift ? index - 5 : index);
                                }
                                else
                                {
                                    var answerBorder = GenerateUtils.GetNewBorder(
                                        "");
                                    bonusTable.Children.Add(answerBorder);
                                    Grid.SetRow(answerBorder, rowIdx + 1);
                                    Grid.SetColumn(answerBorder, shift ? index - 5 : index);
                                }
                            }
                        }
                        else
                        {
                            b = GenerateUtils.GetNewBorder(
                                "");
                            var answerBorder = GenerateUtils.GetNewBorder(
                                "");
                            bonusTable.Children.Add(answerBorder);
                            Grid.SetRow(answerBorder, rowIdx);
                            Grid.SetColumn(answerBorder, index);
                        }
                    }

                    if (b == null)
                        b = GenerateUtils.GetNewBorder("");

                    bonusTable.Children.Add(b);
                    Grid.SetRow(b, rowIdx);
                    // Cells of rows 2 and 3 swap halves when shift is set: index 7 goes to column
                    // 2, and index 2 goes to column 7.
                    if (shift)
                    {
                        if (index > 5)
                        {
                            Grid.SetColumn(b, index - 5);
                        }
                        else
                        {
                            Grid.SetColumn(b, index + 5);
                        }
                    }
                    else
                        Grid.SetColumn(b, index);
                }
            }
            // Номер билета 
            var ticketNum = block1TicketId != Guid.Empty
                ? _ticketService.GetTicketNameById(block1TicketId).Remove(1, 7)
                : "___";
            // Remove(1, 7) keeps the first character of the stored ticket name and drops the next
            // seven, as for block 1 above. An absent block prints ___.
            var ticketNum2 = block2TicketId != Guid.Empty
                ? _ticketService.GetTicketNameById(block2TicketId).Remove(1, 7)
                : "___";
            // Both ticket numbers share the header cell at row 0, column 0.
            var mainBorder = GenerateUtils.GetNewBorder($"{Language.Instance.Get("PrintForm.ReportBiletNumber", "Билет №")} {ticketNum} {ticketNum2} ");
            ((TextBlock)mainBorder.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)mainBorder.Child).FontSize = 12;
            ((TextBlock)mainBorder.Child).HorizontalAlignment = HorizontalAlignment.Left;
            bonusTable.Children.Add(mainBorder);

            //Надпись "Дополнительный блок вопросов"
            mainBorder = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportAdditionalBlockQuestions", "Дополнительный блок вопросов"));
            ((TextBlock)mainBorder.Child).FontSize = 12;
            bonusTable.Children.Add(mainBorder);
            Grid.SetColumn(mainBorder, 1);
            // The heading spans ten columns, matching the cells filled above whatever
            // questionColumnCount is.
            Grid.SetColumnSpan(mainBorder, 10);

            //Номер вопроса
            mainBorder = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberQuestion", "Номер вопроса"));
            ((TextBlock)mainBorder.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)mainBorder.Child).FontSize = 12;
            ((TextBlock)mainBorder.Child).HorizontalAlignment = HorizontalAlignment.Left;
            bonusTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 1);

            // "Номер ответа"
            mainBorder = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номер ответа"));
            ((TextBlock)mainBorder.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)mainBorder.Child).FontSize = 12;
            ((TextBlock)mainBorder.Child).HorizontalAlignment = HorizontalAlignment.Left;
            bonusTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 2);

            // "Отметки экзаменатора"
            mainBorder = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            ((TextBlock)mainBorder.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)mainBorder.Child).FontSize = 12;
            ((TextBlock)mainBorder.Child).HorizontalAlignment = HorizontalAlignment.Left;
            bonusTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 3);

            // "Время решения"
            mainBorder = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportTimeExam", "Время решения"));
            ((TextBlock)mainBorder.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)mainBorder.Child).FontSize = 12;
            ((TextBlock)mainBorder.Child).HorizontalAlignment = HorizontalAlignment.Left;
            bonusTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 4);


            // Bonus time prints only when it is recorded and positive, using the same hh:mm:ss
            // layout as the main page. A null or zero value leaves the cell blank.
            string mentText =
                (examArchive.ElapsedBonusTime != null && examArchive.ElapsedBonusTime.Value.TotalSeconds > 0)
                    ? examArchive.ElapsedBonusTime.Value.ToString(@"hh\:mm\:ss")
                    : "";
            mainBorder = GenerateUtils.GetNewBorder(mentText);
            bonusTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 4);
            Grid.SetColumn(mainBorder, 1);
            Grid.SetColumnSpan(mainBorder, 10);


            // "Результат  (сдал /не сдал)"
            mainBorder = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportResultDoneOrUndone", "Результат  (сдал /не сдал)"));
            ((TextBlock)mainBorder.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)mainBorder.Child).FontSize = 12;
            ((TextBlock)mainBorder.Child).HorizontalAlignment = HorizontalAlignment.Left;
            bonusTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 5);
            // Значение "Результат"
            var resultText = _examService.ExamIsCorrect(examArchive.Exam, examArchive.Student, 1) ? Language.Instance.Get("PrintForm.ReportDone", "сдал") : Language.Instance.Get("PrintForm.ReportUnDone", "не сдал");
            // The result uses the same exam service check as the main page. It is blanked only
            // when no ticket id was collected.
            if (!(ticketIds.Any()))
            {
                resultText = "";
            }
            mainBorder = GenerateUtils.GetNewBorder(resultText);
            bonusTable.Children.Add(mainBorder);
            Grid.SetRow(mainBorder, 5);
            Grid.SetColumn(mainBorder, 1);
            Grid.SetColumnSpan(mainBorder, 10);

            // Gives the label column the same fixed width of 160 as the main page. The grid is
            // returned directly, without an outer border.
            bonusTable.ColumnDefinitions[0].Width = new GridLength(160);

            return bonusTable;
        }
    }
}
