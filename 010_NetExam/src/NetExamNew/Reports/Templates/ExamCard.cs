/*
 * Builds a printable WPF exam sheet for one archived exam attempt: a header with the candidate's
 * and examiner's details, a grid of main-block answers, an optional grid for the additional block,
 * and signature lines. The constructor resolves the five services from the Catel service locator
 * and then builds the whole visual tree once. Both answer tables load the same exam's ExamStudent
 * rows, filter them to the archived student, and look each question up in a map from the question
 * service. The correct answers are pulled from the answer service only for answers that were
 * wrong. The result cell comes from the exam service's pass check.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Globalization;
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Extensions;

namespace Dorleria.NetExam.Templates
{
    /// <summary>
    /// Produces one fixed visual for an archived exam; nothing is recomputed after construction.
    /// </summary>
    class ExamCard_Old : IFrameworkElementGenerator
    {
        /// <summary>
        /// Root element built in the constructor; GetFrameworkElement hands back this same instance
        /// on every call.
        /// </summary>
        FrameworkElement exam_card;

        public ExamCard_Old(ExamArchiveEntry examArchive, double width, double height)
        {
            // The services must be resolved before GenerateExamCard runs, because it and both
            // table builders read these fields.
            _studentCategoryService = ServiceLocator.Default.ResolveType<IStudentCategoryService>();
            _examStudentService = ServiceLocator.Default.ResolveType<IExamStudentService>();
            _answerService = ServiceLocator.Default.ResolveType<IAnswerService>();
            _examService = ServiceLocator.Default.ResolveType<IExamService>();
            _questionService = ServiceLocator.Default.ResolveType<IQuestionService>();

            // Width and height only size the outer grid; the inner tables size themselves through
            // their own row and column minimums.
            exam_card = GenerateExamCard(examArchive, width, height);
        }

        public FrameworkElement GetFrameworkElement()
        {
            return exam_card;
        }
     
        /// <summary>
        /// Lays the sheet out on an 11-row, 2-column grid: title, three rows of paired fields,
        /// examiner line, vehicle category, main table, spacer, optional additional table and
        /// spacer, and the signature block in row 10.
        /// </summary>
        private FrameworkElement GenerateExamCard(ExamArchiveEntry examArchive, double width, double height)
        {
            Grid grid = new Grid
            {
                Width = width,
                Height = height
            };

            // The condition is `<=` rather than `<`, so this adds rows 0 through 10, which is
            // eleven auto-height rows, matching the highest row index used below.
            while (grid.RowDefinitions.Count <= 10)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            while (grid.ColumnDefinitions.Count < 2)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            // The two leading newlines push the title down inside row 0 and leave blank space at
            // the top of the sheet.
            TextBlock tb_title = GenerateUtils.GetTextBlock("\n\n" + Language.Instance.Get("PrintForm.ReportTitleFirst", "Экзаменационный лист") 
                + "\n" + Language.Instance.Get("PrintForm.ReportTitleSecond", "проведения теоретического экзамена"));
            
            tb_title.FontSize = 14;
            tb_title.FontWeight = FontWeights.Bold;
            tb_title.Margin = new Thickness(0, 0, 0, 10);

            grid.Children.Add(tb_title);
            // The title keeps the default row and column 0 and spans both columns.
            Grid.SetColumnSpan(tb_title, 2);

            // Each field panel goes into column 0 or 1 of a row, so each of rows 1 to 3 holds two
            // fields side by side.
            DockPanel panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportLastName", "Фамилия"), examArchive.LastName, "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 1);

            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportFirstName", "Имя"), examArchive.FirstName, "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 1);
            
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportMiddleName", "Отчество"), examArchive.MiddleName, "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 2);

            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportBirthday", "Дата рождения"), examArchive.Birthday.ToShortDateString(), "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 2);

            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportDateExamOfThe", "Дата проведения"), examArchive.Exam.Dt.ToShortDateString(), "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 3);

            // The place-of-exam field is always printed with empty content, so it is left to be
            // filled in by hand.
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportPlaceExam", "Место проведения"), "", "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 3);

            // Workplace gets its trailing comma only when it is non-empty, which avoids a doubled
            // separator. For example, job title "A", no workplace, status "B" and names "X Y Z"
            // give "A,  B, X Y Z".
            string InspectorInfo = String.Format("{0}, {1} {2}, {3} {4} {5}",
                                                 examArchive.JobTitle,
                                                 !string.IsNullOrEmpty(examArchive.Workplace) ? examArchive.Workplace + "," : "",
                                                 examArchive.JobStatus,
                                                 examArchive.InspectorLastName,
                                                 examArchive.InspectorFirstName,
                                                 examArchive.InspectorMiddleName);

            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.Inspector", "Экзаменатор"), InspectorInfo,
                Language.Instance.Get("PrintForm.InspectorData", "(должность, подразделение, звание, фамилия, имя, отчество)"));
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 4);
            Grid.SetColumnSpan(panel, 2);

            // First throws if the archived VehicleCategory key is not among the student categories
            // returned by the service, so the card cannot be built for an unknown category.
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportCategoryOrSubcategory", "Категория (подкатегория) ТС"), 
            _studentCategoryService.GetStudentCategories().First(e => e.Key == examArchive.VehicleCategory).Value,
                     "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 5);
            
            // Main answer table fills row 6 across both columns.
            FrameworkElement main_answer_table = GenerateExamCardMainTable(examArchive);
            grid.Children.Add(main_answer_table);
            Grid.SetRow(main_answer_table, 6);
            Grid.SetColumnSpan(main_answer_table, 2);

            // The empty text block with a bottom margin acts only as vertical spacing below the
            // main table.
            tb_title = GenerateUtils.GetTextBlock("");
            tb_title.Margin = new Thickness(0, 0, 0, 10);
            grid.Children.Add(tb_title);
            Grid.SetRow(tb_title, 7);
            
            // The additional table and its spacer are added only when this student has at least
            // one bonus question in the exam; otherwise rows 8 and 9 stay empty, their Auto height
            // collapses, and the signature block moves up.
            if (_examStudentService.GetExamStudentsByExamId(examArchive.ExamId).Any(q => q.IsBonus && q.StudentId == examArchive.StudentId))
            {
                FrameworkElement additional_answer_table = GenerateExamCardAdditionalTable(examArchive);
                grid.Children.Add(additional_answer_table);
                Grid.SetRow(additional_answer_table, 8);
                Grid.SetColumnSpan(additional_answer_table, 2);

                tb_title = GenerateUtils.GetTextBlock("");
                tb_title.Margin = new Thickness(0, 0, 0, 10);
                grid.Children.Add(tb_title);
                Grid.SetRow(tb_title, 9);
            }
            
            // Passing true prints the examiner's abbreviated name under the signature line.
            Panel bottom_panel = GetBottomSignaturePanel(examArchive, true);
            grid.Children.Add(bottom_panel);
            Grid.SetRow(bottom_panel, 10);
            Grid.SetColumnSpan(bottom_panel, 2);
            
            return grid;
        }

        /// <summary>
        /// Builds a signature area of four rows at least 55 units high and three columns: row 0 is
        /// the examiner and row 1 is the candidate, each with a caption, a signature line and a
        /// name line. Rows 2 and 3 receive no children and only add height.
        /// </summary>
        public static Panel GetBottomSignaturePanel(ExamArchiveEntry examArchive, bool fillInspectorFIO)
        {
            Grid grid = new Grid();
            grid.Margin = new Thickness(0, 10, 0, 0);
            // As in the main layout, `<=` yields four rows, numbered 0 to 3.
            while (grid.RowDefinitions.Count <= 3)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 55 });
            }

            while (grid.ColumnDefinitions.Count < 3)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { });
            }

            string StudentDisplayShortName = examArchive.StudentDisplayShortName;

            // The caption spans columns 0 and 1, while the signature panel is also placed in
            // column 1, so the two overlap in that cell; top-left alignment keeps the caption at
            // the cell's upper left.
            TextBlock tb = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.Inspector", "Экзаменатор"));
            tb.FontSize = 14;
            tb.VerticalAlignment = VerticalAlignment.Top;
            tb.HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(tb);
            Grid.SetColumnSpan(tb, 2);

            StackPanel panel = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.InspectorSignature", "(подпись экзаменатора)"), "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 1);

            // When fillInspectorFIO is false, the examiner's name line is left blank for
            // handwriting.
            string fioInspectorAbbr = "";
            if (fillInspectorFIO)
            {
                // Gives "LastName F.M." style initials. The first name's initial goes through
                // SubstringSafe, while the middle initial and its dot are added only when the
                // middle name is non-empty, so a missing middle name gives "LastName F.".
                fioInspectorAbbr = String.Format("{0} {1}.{2}",
                                           examArchive.InspectorLastName,
                                           examArchive.InspectorFirstName.SubstringSafe(0, 1),
                                           !string.IsNullOrEmpty(examArchive.InspectorMiddleName)
                                               ? examArchive.InspectorMiddleName.Substring(0, 1) + "."
                                               : "");
            }

            // The examiner's name line reuses the caption key labelled for the student's name.
            panel = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportFioStudent", "(Ф.И.О.)"), fioInspectorAbbr);

            panel.Margin = new Thickness(10, 0, 0, 0);
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 2);

            tb = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportRusultIsFamiliar", "С результатом экзамена ознакомлен"));
            tb.FontSize = 14;
            tb.VerticalAlignment = VerticalAlignment.Top;
            tb.HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(tb);
            Grid.SetColumnSpan(tb, 2);
            Grid.SetRow(tb, 1);

            panel = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportSignLower", "(подпись кандидата в водители)"), "");
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 1);

            // The candidate's name is the archive's precomputed short display name and is always
            // filled in, whatever the flag says.
            panel = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportFioStudent", "(Ф.И.О.)"), StudentDisplayShortName);
            panel.Margin = new Thickness(10, 0, 0, 0);
            grid.Children.Add(panel);
            Grid.SetColumn(panel, 2);
            Grid.SetRow(panel, 1);

            return grid;
        }

        /// <summary>
        /// Builds the main-block table. Row 0 is the block title, row 1 holds question numbers, row
        /// 2 the given answers, row 3 the examiner marks, row 4 the time and row 5 the result.
        /// Column 0 holds the row captions and columns 1 to N hold one question each.
        /// </summary>
        FrameworkElement GenerateExamCardMainTable(ExamArchiveEntry examArchive)
        {
            Grid grid = new Grid();

            // All students' answers for the exam are loaded here, and each lookup below filters by
            // StudentId.
            List<ExamStudent> questions = _examStudentService.GetExamStudentsByExamId(examArchive.ExamId).ToList();
            var questionsMap = _questionService.GetQuestionDictByExamStudents(questions);

            // Counts the distinct tickets among this student's bonus questions. A non-empty list
            // later replaces the pass or fail result with the additional-block note.
            var examTickets = questions.Where(q => q.IsBonus && q.StudentId == examArchive.StudentId).Select(q => questionsMap[q.QuestionId].TicketId).Distinct().ToList();
            // Method code 2 gives 25 question columns; any other value gives 20.
            int questionCount = examArchive.Exam.Metodik == 2 ? 25 : 20;

            while (grid.RowDefinitions.Count < 6)
            {
                grid.RowDefinitions.Add(new RowDefinition { MinHeight = 25 });
            }

            // One extra column holds the row captions, so 20 questions need 21 columns.
            while (grid.ColumnDefinitions.Count < questionCount + 1) //+1 для заголовка
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 5 });
            }


            int index = 1;
            // Pass 1 writes the question numbers into row 1. Pass 2 writes the answers into row 2
            // and the marks into row 3. Pass 3 adds an empty bordered cell in row 3, in the same
            // cell as the mark from pass 2.
            for (int i = 1; i <= 3; i++)
            {
                index = 1;
                for (; index <= questionCount; index++)
                {
                    Border textBlock = null;
                    if (i == 1)
                    {
                        textBlock = GenerateUtils.GetNewBorder(index.ToString(CultureInfo.InvariantCulture));
                    }
                    if (i == 2)
                    {
                        // The question in column `index` is the student's non-bonus question whose
                        // OriginalNum equals index - 1, so OriginalNum is zero-based. First throws
                        // if any of the 1 to N positions has no such question.
                        var question = questions.First(s => s.IsBonus == false && questionsMap[s.QuestionId].OriginalNum == index - 1 && s.StudentId == examArchive.StudentId);
                        // A question with no recorded answer shows "-"; otherwise the stored
                        // answer number is passed through GenerateUtils.Inc for display.
                        textBlock = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(question.AnswerNumber) ? "-" : GenerateUtils.Inc(question.AnswerNumber));

                        Border textBlock1;
                        // Correct answers leave the mark cell empty. Wrong ones list the correct
                        // answer numbers, shown one-based: OrdinalNumber values 0 and 2 print
                        // "1,3".
                        if (question.IsCorrect)
                        {
                            textBlock1 = GenerateUtils.GetNewBorder("");
                        }
                        else
                        {
                            textBlock1 = GenerateUtils.GetNewBorder(string.Join(",", _answerService.GetCorrectAnswerByQuestion(question.QuestionId).Select(a => (a.OrdinalNumber + 1).ToString(CultureInfo.InvariantCulture)).ToArray()));
                        }

                        grid.Children.Add(textBlock1);
                        // The mark is placed one row below the answer, in row 3.
                        Grid.SetRow(textBlock1, i + 1);
                        Grid.SetColumn(textBlock1, index);
                    }

                    // Only pass 3 reaches this point with no cell, so it gets an empty border.
                    if (textBlock == null)
                    {
                        textBlock = GenerateUtils.GetNewBorder("");
                    }

                    grid.Children.Add(textBlock);
                    Grid.SetRow(textBlock, i);
                    Grid.SetColumn(textBlock, index);
                }
            }

            // With no row or column set, the block title sits in row 0 and spans every column,
            // including the caption column.
            var textBlock2 = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportMainBlockQuestions", "Основной блок вопросов"));
            ((TextBlock)(textBlock2.Child)).FontSize = 12;

            grid.Children.Add(textBlock2);
            Grid.SetColumn(textBlock2, 0);
            Grid.SetColumnSpan(textBlock2, questionCount + 1);

            textBlock2 = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberQuestion", "Номер вопроса"));
            ((TextBlock)(textBlock2.Child)).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)(textBlock2.Child)).FontSize = 12;
            ((TextBlock)(textBlock2.Child)).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 1);

            textBlock2 = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номер ответа"));
            ((TextBlock)(textBlock2.Child)).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)(textBlock2.Child)).FontSize = 12;
            ((TextBlock)(textBlock2.Child)).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 2);

            textBlock2 = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            ((TextBlock)(textBlock2.Child)).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)(textBlock2.Child)).FontSize = 12;
            ((TextBlock)(textBlock2.Child)).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 3);

            textBlock2 = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportTimeExam", "Время решения"));
            ((TextBlock)(textBlock2.Child)).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)(textBlock2.Child)).FontSize = 12;
            ((TextBlock)(textBlock2.Child)).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 4);

            // ElapsedTime is formatted as hh:mm:ss, and the value spans all question columns in
            // row 4.
            var time = examArchive.ElapsedTime;
            textBlock2 = GenerateUtils.GetNewBorder( time.ToString(@"hh\:mm\:ss"));
            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 4);
            Grid.SetColumn(textBlock2, 1);
            Grid.SetColumnSpan(textBlock2, questionCount);

            textBlock2 = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportDoneOrUndoneOrAdditionalBlock", "Результат  (сдал /не сдал/ дополнительный блок)"));
            ((TextBlock)(textBlock2.Child)).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)(textBlock2.Child)).FontSize = 12;
            ((TextBlock)(textBlock2.Child)).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 5);

            // The pass or fail text comes from the exam service for this exam and student.
            string examResult = _examService.ExamIsCorrect(examArchive.Exam, examArchive.Student) ? 
                                                Language.Instance.Get("PrintForm.ReportDone", "сдал") : 
                                                Language.Instance.Get("PrintForm.ReportUnDone", "не сдал");

            // Any bonus ticket overrides that text with the additional-block label, even if the
            // service reported a pass.
            if (examTickets.Count > 0)
            {
                examResult = Language.Instance.Get("PrintForm.ReportAdditionalBlock", "дополнительный блок");
            }
            textBlock2 = GenerateUtils.GetNewBorder(examResult);

            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 5);
            Grid.SetColumn(textBlock2, 1);
            Grid.SetColumnSpan(textBlock2, questionCount);

            // The caption column is fixed at 160 wide; the question columns share the remaining
            // width, each at least 5 wide.
            grid.ColumnDefinitions[0].Width = new GridLength(160); //Длина первой ячейки

            // The thin outer border frames the main table only; the additional table is returned
            // without one.
            return new Border()
                    {
                        Child = grid,
                        BorderThickness = new Thickness(0.5),
                        BorderBrush = Brushes.Black,
                    };
        }

        /// <summary>
        /// Builds the additional-block table with the same six-row layout as the main table but ten
        /// question columns. Columns 1 to 5 hold the first bonus ticket and columns 6 to 10 the
        /// second, with a swap of the two halves when the first ticket has no questions.
        /// </summary>
        FrameworkElement GenerateExamCardAdditionalTable(ExamArchiveEntry examArchive)
        {
            Grid grid = new Grid();
            // Guid.Empty remains as the ticket id of any block for which no ticket was found.
            Guid block1TicketId = Guid.Empty, block2TicketId = Guid.Empty;
            List<ExamStudent> questions = _examStudentService.GetExamStudentsByExamId(examArchive.ExamId).ToList();
            var questionsMap = _questionService.GetQuestionDictByExamStudents(questions);
            // Ticket ids here are nullable, which is why each one is checked for null before
            // .Value below.
            var examTickets = questions.Where(q => q.IsBonus && q.StudentId == examArchive.StudentId).Select(q => questionsMap[q.QuestionId].TicketId).Distinct().ToList();

            // Two distinct tickets fill both blocks, while a single ticket fills only the first.
            // Their order is the order in which the tickets are first met among this student's
            // bonus questions.
            if (examTickets.Count == 2)
            {
                if (examTickets[0] != null)
                    block1TicketId = examTickets[0].Value;
                if (examTickets[1] != null)
                    block2TicketId = examTickets[1].Value;
            }
            else if (examTickets.Count == 1 && examTickets[0] != null)
            {
                block1TicketId = examTickets[0].Value;
            }

            while (grid.RowDefinitions.Count < 6)
            {
                grid.RowDefinitions.Add(new RowDefinition { MinHeight = 25 });
            }

            // Ten question columns plus the caption column, each at least 29.1 wide.
            while (grid.ColumnDefinitions.Count < 11)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 29.1 });
            }

            // Each block's questions are sorted by OriginalNum, so array position 0 is the
            // lowest-numbered question of that ticket.
            var firstBlockQuestions = questions.Where(s => s.IsBonus 
                            && questionsMap[s.QuestionId].TicketId == block1TicketId
                            && s.StudentId == examArchive.StudentId).OrderBy(o => questionsMap[o.QuestionId].OriginalNum).ToArray();
             var secondBlockQuestions = questions.Where(s => s.IsBonus
                            && questionsMap[s.QuestionId].TicketId == block2TicketId
                            && s.StudentId == examArchive.StudentId).OrderBy(o => questionsMap[o.QuestionId].OriginalNum).ToArray();

            // index is reset at the start of every pass, while swapBlocks persists across passes
            // once it is set.
            int index = 1;
            // Set during pass 2 when the first block has no question for position 1, meaning it is
            // empty; from then on the answer and mark-row cells of columns 1–5 and 6–10 trade
            // places.
            bool swapBlocks = false;
            for (int i = 1; i <= 3; i++)
            {
                index = 1;
                // Pass 1 numbers columns 1 to 10, and pass 3 only adds empty cells; pass 2 fills
                // the answers and marks.
                for (; index <= 10; index++)
                {
                    Border textBlock = null;
                    if (i == 1)
                    {
                        textBlock = GenerateUtils.GetNewBorder(index.ToString(CultureInfo.InvariantCulture));
                    }
                    else if (i == 2)
                    {
                        //на первом блоке может быть не полный билет
                        if (index < 6)
                        {
                            // Positions 1 to 5 read the first block by array index, and a short
                            // first block leaves its trailing positions empty.
                            ExamStudent examStudent = null;
                            if (firstBlockQuestions.Length >= index)
                                examStudent = firstBlockQuestions[index - 1];

                            if (examStudent == null)
                            {
                                textBlock = GenerateUtils.GetNewBorder("");

                                var textBlock1 = GenerateUtils.GetNewBorder("");
                                grid.Children.Add(textBlock1);
                                Grid.SetRow(textBlock1, i + 1);
                                Grid.SetColumn(textBlock1, index);

                                // Only an empty position 1 triggers the swap. The swap does not
                                // affect the numbers from pass 1, which were placed before it.
                                if (index == 1)
                                {
                                    swapBlocks = true;
                                }
                            }
                            else
                            {
                                textBlock = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(examStudent.AnswerNumber) ? "-" : GenerateUtils.Inc(examStudent.AnswerNumber));

                                Border textBlock1;
                                if (!examStudent.IsCorrect)
                                {
                                    textBlock1 = GenerateUtils.GetNewBorder(string.Join(",", _answerService.GetCorrectAnswerByQuestion(examStudent.QuestionId).Select(a => (a.OrdinalNumber + 1).ToString(CultureInfo.InvariantCulture)).ToArray()));

                                }
                                else
                                {
                                    textBlock1 = GenerateUtils.GetNewBorder("");
                                }

                                grid.Children.Add(textBlock1);
                                Grid.SetRow(textBlock1, i + 1);
                                Grid.SetColumn(textBlock1, swapBlocks ? index - 5 : index);
                            }
                        }
                        else if (index > 5)
                        {
                            // Positions 6 to 10 map to array entries 0 to 4 through (index - 1) %
                            // 5, so position 6 reads entry 0 and position 10 reads entry 4.
                            ExamStudent examStudent = null;
                            // An empty second block leaves positions 6 to 10 blank.
                            if (secondBlockQuestions.Any())
                                examStudent = secondBlockQuestions[(index - 1) % 5];

                            if (examStudent == null)
                            {
                                textBlock = GenerateUtils.GetNewBorder("");

                                var textBlock1 = GenerateUtils.GetNewBorder("");
                                grid.Children.Add(textBlock1);
                                Grid.SetRow(textBlock1, i + 1);
                                Grid.SetColumn(textBlock1, index);
                            }
                            else
                            {
                                textBlock = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(examStudent.AnswerNumber) ? "-" : GenerateUtils.Inc(examStudent.AnswerNumber));

                                Border textBlock1;
                                if (!examStudent.IsCorrect)
                                {
                                    textBlock1 = GenerateUtils.GetNewBorder(string.Join(",", _answerService.GetCorrectAnswerByQuestion(examStudent.QuestionId).Select(a => (a.OrdinalNumber + 1).ToString(CultureInfo.InvariantCulture)).ToArray()));
                                }
                                else
                                {
                                    textBlock1 = GenerateUtils.GetNewBorder("");
                                }

                                grid.Children.Add(textBlock1);
                                Grid.SetRow(textBlock1, i + 1);
                                Grid.SetColumn(textBlock1, swapBlocks ? index - 5 : index);
                            }
                        }
                        else
                        {
                            textBlock = GenerateUtils.GetNewBorder("");

                            var textBlock1 = GenerateUtils.GetNewBorder("");
                            grid.Children.Add(textBlock1);
                            Grid.SetRow(textBlock1, i);
                            Grid.SetColumn(textBlock1, index);
                        }
                    }

                    // Pass 1 sets its own cell; pass 3 and the blank branches get an empty border
                    // here.
                    if (textBlock == null)
                    {
                        textBlock = GenerateUtils.GetNewBorder("");
                    }
                 
                    grid.Children.Add(textBlock);
                    Grid.SetRow(textBlock, i);
                    // With the swap active, position 7 is drawn in column 2 and position 2 in
                    // column 7. The second ticket's answers then appear under question numbers 1
                    // to 5.
                    if (swapBlocks)
                    {
                        Grid.SetColumn(textBlock, index > 5 ? index - 5 : index + 5);
                    }
                    else
                    {
                        Grid.SetColumn(textBlock, index);
                    }
                }
            }

            var textBlock2 = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportAdditionalBlockQuestions", "Дополнительный блок вопросов"));
            ((TextBlock)(textBlock2.Child)).FontSize = 12;
            grid.Children.Add(textBlock2);
            Grid.SetColumn(textBlock2, 0);
            Grid.SetColumnSpan(textBlock2, 11);

            textBlock2 = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberQuestion", "Номер вопроса"));
            ((TextBlock)(textBlock2.Child)).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)(textBlock2.Child)).FontSize = 12;
            ((TextBlock)(textBlock2.Child)).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 1);

            textBlock2 = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номер ответа"));
            ((TextBlock)(textBlock2.Child)).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)(textBlock2.Child)).FontSize = 12;
            ((TextBlock)(textBlock2.Child)).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 2);

            textBlock2 = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            ((TextBlock)(textBlock2.Child)).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)(textBlock2.Child)).FontSize = 12;
            ((TextBlock)(textBlock2.Child)).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 3);

            textBlock2 = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportTimeExam", "Время решения"));
            ((TextBlock)(textBlock2.Child)).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)(textBlock2.Child)).FontSize = 12;
            ((TextBlock)(textBlock2.Child)).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 4);

            // The bonus time cell stays blank when no bonus time was recorded or it is zero or
            // negative; otherwise it is formatted as hh:mm:ss.
            textBlock2 = GenerateUtils.GetNewBorder(examArchive.ElapsedBonusTime == null || examArchive.ElapsedBonusTime.Value.TotalSeconds <= 0 ?
                        "" :
                        examArchive.ElapsedBonusTime.Value.ToString(@"hh\:mm\:ss"));
            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 4);
            Grid.SetColumn(textBlock2, 1);
            Grid.SetColumnSpan(textBlock2, 10);

            textBlock2 = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportResultDoneOrUndone", "Результат  (сдал /не сдал)"));
            ((TextBlock)(textBlock2.Child)).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)(textBlock2.Child)).FontSize = 12;
            ((TextBlock)(textBlock2.Child)).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 5);

            // Uses the same pass check as the main table, but with no additional-block override.
            string examResult = _examService.ExamIsCorrect(examArchive.Exam, examArchive.Student) ? 
                                                Language.Instance.Get("PrintForm.ReportDone", "сдал") :
                                                Language.Instance.Get("PrintForm.ReportUnDone", "не сдал");

            // With no bonus tickets the result cell is blank. In practice this table is built only
            // when bonus questions exist.
            if (!examTickets.Any())
            {
                examResult = "";
            }
            textBlock2 = GenerateUtils.GetNewBorder(examResult);

            grid.Children.Add(textBlock2);
            Grid.SetRow(textBlock2, 5);
            Grid.SetColumn(textBlock2, 1);
            Grid.SetColumnSpan(textBlock2, 10);

            // The caption column matches the main table's 160 width, so the caption columns of the
            // two tables line up.
            grid.ColumnDefinitions[0].Width = new GridLength(160); //Длина первой ячейки

            return grid;
        }

        /// <summary>
        /// Services resolved once in the constructor and shared by all the builder methods.
        /// </summary>
        private readonly IStudentCategoryService _studentCategoryService;
        private readonly IExamStudentService _examStudentService;
        private readonly IAnswerService _answerService;
        private readonly IExamService _examService;
        private readonly IQuestionService _questionService;
    }
}
