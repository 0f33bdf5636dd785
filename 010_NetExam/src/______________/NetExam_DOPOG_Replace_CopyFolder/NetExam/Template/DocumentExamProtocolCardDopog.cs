/*
 * Builds printable WPF layouts for one exam: a paginated protocol that lists every student of
 * CurrentExam, and a per-student exam sheet with an answer grid. AppendToDocument calls
 * GenerateProtokol, which stacks a header grid, the GetTitle column header and one GetStudentRow
 * grid per student, and splits them into FixedPage pages by adding up element heights.
 * GenerateExamCard lays out the student's personal details and embeds GenerateExamCardTable. That
 * table resolves each of the student's ExamStudent records through NetExam.DB.Database and sorts
 * them into main questions and up to two bonus ticket groups. Every method reads CurrentExam, so
 * it must be set before any of them runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Common;
using NetExam.Controls.Lessons;
using NetExam.DataAccess.DB.Entities;

namespace NetExam.Template
{
    class DocumentExamProtocolCardDOPOG : DocumentTemplate, IDocumentExamProtocolCard
    {
        /// <summary>
        /// The one piece of state shared by all generators; both constructors assign it. No shown
        /// member checks it for null, so a null exam fails at its first member access.
        /// </summary>
        public Exam CurrentExam { get; set; }

        /// <summary>
        /// о всех экзаменах
        /// </summary>
        public DocumentExamProtocolCardDOPOG(List<Exam> exams, Exam currentExam)
            : base()
        {
            CurrentExam = currentExam;
        }

        /// <summary>
        /// только о текущем экзамене
        /// </summary>
        public DocumentExamProtocolCardDOPOG(Exam currentExam)
            : base()
        {
            CurrentExam = currentExam;
        }

        /// <summary>
        /// ExamStudents holds one record per question given to a student, so a student appears many
        /// times. Select plus Distinct (by the Student type's equality) collapses them to one entry
        /// each, sorted by lastName. The query is deferred, so it runs again on each enumeration;
        /// GenerateProtokol numbers its rows in this order.
        /// </summary>
        public IEnumerable<Student> CurrentExamStudents
        {
            get
            {
                return CurrentExam.ExamStudents.Select(s=>s.Student).Distinct().OrderBy(s=>s.lastName);
            }
        }

        /// <summary>
        /// Builds the answer grid for one student. Columns 0 and 1 hold captions, columns 2 to
        /// Count+1 hold one question each, and column Count+2 is the signature column. Row 1 shows
        /// question numbers, rows 2 to 4 show the given answers for the main questions and the two
        /// bonus blocks, rows 5 to 7 repeat those three rows with the correct answers, and row 8
        /// holds the final result.
        /// </summary>
        public FrameworkElement GenerateExamCardTable(Student curStudent)
        {
            Grid grid = new Grid();

            // Keeps only this student's records. Each record id becomes a key mapping to its
            // resolved question (OriginalNum, TicketGroupId, TicketName); ToDictionary throws if
            // two records share an id.
            var examStudents = CurrentExam.ExamStudents.Where(q => q.Student.id == curStudent.id).ToList();
            var questionsMap = examStudents.ToDictionary(s => s.id, NetExam.DB.Database.ResolveExamStudentQuestion);

            // Bonus questions are grouped by ticket group, and each distinct group becomes one
            // bonus row, in the order in which it is first met.
            List<Guid> Blocks = examStudents
                .Where(q=>q.isBonus)
                .Select(q => questionsMap[q.id].TicketGroupId)
                .Distinct().ToList();

            // The number of main questions sets how many question columns the grid has. Bonus rows
            // reuse these same columns.
            int Count = examStudents.Count(q=>!q.isBonus);

            Guid Block1TicketId = Guid.Empty;
            Guid Block2TicketId = Guid.Empty;

            // Only exactly one or exactly two groups fill the block ids. With no groups, or with
            // more than two, both ids stay Guid.Empty and rows 3 and 4 are drawn blank.
            if (Blocks.Count == 2)
            {
                Block1TicketId = Blocks[0];
                Block2TicketId = Blocks[1];
            }
            else if (Blocks.Count == 1)
            {
                Block1TicketId = Blocks[0];
            }

            // Nine rows: header, question numbers, three answer rows, three correction rows and
            // the result row.
            while (grid.RowDefinitions.Count < 9)
                grid.RowDefinitions.Add(new RowDefinition { MinHeight = 25.0 });

            // Two caption columns, one column per main question, and the signature column: for
            // example, 20 questions give 23 columns.
            while (grid.ColumnDefinitions.Count < Count + 3)
                grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 5 });

            Border bor = new Border();

            // Fills rows 1 to 4, placing question number index in column index+1. Row 2 to 4
            // passes also place their paired correction cell three rows lower.
            for (int row = 1; row < 5; row++)
            {
                for (int index = 1; index <= Count; index++)
                {
                    bor = null;

                    if (row == 1)
                        bor = GenerateUtils.GetNewBorder(index.ToString());

                    if (row == 2)
                    {
                        // OriginalNum is zero-based while index starts at 1, hence index-1. First
                        // throws if no main question carries that number, so the main questions
                        // must be numbered 0 to Count-1 without gaps.
                        var qq = examStudents.Where(s => !s.isBonus && questionsMap[s.id].OriginalNum == index-1).First();
                        // An empty answerNumber means no answer was given and prints "-".
                        // Otherwise the stored value is passed through GenerateUtils.Inc before it
                        // is printed.
                        if (string.IsNullOrEmpty(qq.answerNumber))
                            bor = GenerateUtils.GetNewBorder("-");
                        else
                            bor = GenerateUtils.GetNewBorder(GenerateUtils.Inc(qq.answerNumber));

                        Border bor2;
                        // A correct answer leaves the correction cell empty; a wrong one lists the
                        // numbers from GetCorrectAnswerNumbers, so the correction rows show only
                        // mistakes.
                        if (qq.isCorrect)
                            bor2 = GenerateUtils.GetNewBorder("");
                        else
                            bor2 = GenerateUtils.GetNewBorder(NetExam.DB.Database.GetCorrectAnswerNumbers(qq));
                        grid.Children.Add(bor2);
                        // Row 2 maps to row 5 here, and in the bonus branches row 3 maps to row 6
                        // and row 4 to row 7, under the examiner-marks caption.
                        Grid.SetRow(bor2, row + 3);
                        Grid.SetColumn(bor2, index + 1);
                    }

                    if (row == 3)
                    {
                        if (Block1TicketId != Guid.Empty)
                        {
                            // Bonus questions are matched to a column by the same zero-based
                            // OriginalNum, restricted to block 1's ticket group. A bonus question
                            // whose number is Count or more has no column and is not shown.
                            var qq = examStudents.Where(s => s.isBonus && questionsMap[s.id].OriginalNum == index - 1 && questionsMap[s.id].TicketGroupId == Block1TicketId)
                                .FirstOrDefault();

                            // A bonus block may hold fewer questions than there are main
                            // questions; the missing positions get empty cells in both the answer
                            // row and the correction row, so the grid lines stay complete.
                            if (qq == null)
                            {
                                bor = GenerateUtils.GetNewBorder("");
                                var border = GenerateUtils.GetNewBorder("");
                                grid.Children.Add(border);
                                Grid.SetRow(border, row + 3);
                                Grid.SetColumn(border, index + 1);
                            }
                            else if (qq != null)
                            {
                                if (string.IsNullOrEmpty(qq.answerNumber))
                                    bor = GenerateUtils.GetNewBorder("-");
                                else
                                    bor = GenerateUtils.GetNewBorder(GenerateUtils.Inc(qq.answerNumber));

                                Border border;

                                if (!qq.isCorrect)
                                    border = GenerateUtils.GetNewBorder(NetExam.DB.Database.GetCorrectAnswerNumbers(qq));
                                else
                                    border = GenerateUtils.GetNewBorder("");
                                grid.Children.Add(border);
                                Grid.SetRow(border, row + 3);
                                Grid.SetColumn(border, index + 1);
                            }
                        }
                        else
                        {
                            bor = GenerateUtils.GetNewBorder("");
                            var border = GenerateUtils.GetNewBorder("");
                            grid.Children.Add(border);
                            Grid.SetRow(border, row + 3);
                            Grid.SetColumn(border, index + 1);
                        }
                        
                    }

                    if (row == 4)
                    {
                        if (Block2TicketId != Guid.Empty)
                        {
                            // Same logic as row 3, applied to the second bonus ticket group and
                            // placed in rows 4 and 7.
                            var qq = examStudents.Where(s => s.isBonus && questionsMap[s.id].OriginalNum == index - 1 && questionsMap[s.id].TicketGroupId == Block2TicketId)
                                .FirstOrDefault();

                            if (qq == null)
                            {
                                bor = GenerateUtils.GetNewBorder("");
                                var border = GenerateUtils.GetNewBorder("");
                                grid.Children.Add(border);
                                Grid.SetRow(border, row + 3);
                                Grid.SetColumn(border, index + 1);
                            }
                            else if (qq != null)
                            {
                                if (string.IsNullOrEmpty(qq.answerNumber))
                                    bor = GenerateUtils.GetNewBorder("-");
                                else
                                    bor = GenerateUtils.GetNewBorder(GenerateUtils.Inc(qq.answerNumber));

                                Border border;

                                if (!qq.isCorrect)
                                    border = GenerateUtils.GetNewBorder(NetExam.DB.Database.GetCorrectAnswerNumbers(qq));
                                else
                                    border = GenerateUtils.GetNewBorder("");
                                grid.Children.Add(border);
                                Grid.SetRow(border, row + 3);
                                Grid.SetColumn(border, index + 1);
                            }
                        }
                        else
                        {
                            bor = GenerateUtils.GetNewBorder("");
                            var border = GenerateUtils.GetNewBorder("");
                            grid.Children.Add(border);
                            Grid.SetRow(border, row + 3);
                            Grid.SetColumn(border, index + 1);
                        }

                    }

                    if (bor == null)
                        bor = GenerateUtils.GetNewBorder("");
                    // The cell built for this row and column, placed in the upper half of the
                    // table.
                    grid.Children.Add(bor);
                    Grid.SetRow(bor, row);
                    Grid.SetColumn(bor, index + 1);
                }
            }

            // Top-left caption spanning rows 0 and 1 and both caption columns. The "{1} {0}"
            // format puts the localized label before the ticket name that Lesson.ExtractTicketName
            // returns.
            bor = GenerateUtils.GetNewBorder(String.Format("{1} {0}", Lesson.ExtractTicketName(CurrentExam, curStudent, 1, (SharedNetExam.e_test_procedures)CurrentExam.metodik),
                                                                            Common.Language.Instance.Get("PrintForm.ReportBiletNumber", "Билет №")));
            grid.Children.Add(bor);
            Grid.SetColumnSpan(bor, 2);
            Grid.SetRowSpan(bor, 2);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номера ответа"));
            grid.Children.Add(bor);
            Grid.SetColumnSpan(bor, 2);
            Grid.SetRow(bor, 2);

            // A single caption for both bonus rows, sitting in column 0 of rows 3 and 4; column 1
            // of those rows names each bonus ticket.
            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportExtensionQuestion", "Дополни- тельные вопросы"));
            grid.Children.Add(bor);
            Grid.SetRowSpan(bor, 2);
            Grid.SetRow(bor, 3);

            // Shows "___" when block 1 has no group; GetBonusTicketName also returns "___" when
            // the name cannot be found.
            bor = GenerateUtils.GetNewBorder(String.Format("{1} {0}", GetBonusTicketName(Block1TicketId, questionsMap),
                                                                            Common.Language.Instance.Get("PrintForm.ReportBiletNumber", "Билет №")));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 1);
            Grid.SetRow(bor, 3);

            bor = GenerateUtils.GetNewBorder(String.Format("{1} {0}", GetBonusTicketName(Block2TicketId, questionsMap),
                                                                            Common.Language.Instance.Get("PrintForm.ReportBiletNumber", "Билет №")));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 1);
            Grid.SetRow(bor, 4);

            // Caption for the correction rows 5 to 7.
            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            grid.Children.Add(bor);
            Grid.SetColumnSpan(bor, 2);
            Grid.SetRow(bor, 5);
            Grid.SetRowSpan(bor, 3);

            // Header over all question columns in row 0, above the question numbers in row 1.
            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportNumberQuestions", "Номера вопросов"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 2);
            Grid.SetColumnSpan(bor, Count);

            // The signature caption takes rows 0 and 1 of the last column. The empty border that
            // follows fills rows 2 to 7 beneath it.
            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportSign", "Подпись кандидата в водители"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, Count + 2);
            Grid.SetRowSpan(bor, 2);
            grid.ColumnDefinitions[Count + 2].Width = new GridLength(0, GridUnitType.Auto);

            bor = GenerateUtils.GetNewBorder("");
            grid.Children.Add(bor);
            Grid.SetColumn(bor, Count + 2);
            Grid.SetRowSpan(bor, 6);
            Grid.SetRow(bor, 2);
            grid.ColumnDefinitions[Count + 2].Width = new GridLength(0, GridUnitType.Auto);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportTotalSign", "Итоговая оценка, подпись, фамилия экзаменатора"));
            grid.Children.Add(bor);
            Grid.SetRow(bor, 8);
            Grid.SetColumnSpan(bor, 2);

            // Result row: "passed" or "not passed", taken from Lesson.ExamIsCorrect for the
            // student, followed by the examiner's full name, spanning the question columns and the
            // signature column.
            bor = GenerateUtils.GetNewBorder(String.Format(
                "{0}. {1}",
                Lesson.ExamIsCorrect(CurrentExam, curStudent, 1)
                    ? Common.Language.Instance.Get("PrintForm.ReportDone", "Сдал")
                    : Common.Language.Instance.Get("PrintForm.ReportUnDone", "Не сдал"),
                String.Format("{0} {1} {2}", CurrentExam.Instructor.last_name, CurrentExam.Instructor.first_name,
                              CurrentExam.Instructor.mid_name)));
            grid.Children.Add(bor);
            Grid.SetRow(bor, 8);
            Grid.SetColumn(bor, 2);
            Grid.SetColumnSpan(bor, Count + 1);

            // These fixed sizes are applied last. The 90 for the signature column replaces the
            // Auto width set on it earlier.
            grid.ColumnDefinitions[0].Width = new GridLength(80);
            grid.ColumnDefinitions[1].Width = new GridLength(80);
            grid.RowDefinitions[8].Height = new GridLength(60);
            grid.ColumnDefinitions[Count + 2].Width = new GridLength(90);

            // The outer border gives the whole table a thin black frame.
            return new Border { Child = grid, BorderThickness = new Thickness(0.5), BorderBrush = System.Windows.Media.Brushes.Black };
        }

        /// <summary>
        /// Resolves the caption for a bonus ticket group by searching the resolved questions for
        /// any question in that group.
        /// </summary>
        private static string GetBonusTicketName(
            Guid ticketGroupId,
            IDictionary<Guid, NetExam.DB.Database.ResolvedExamStudentQuestion> questionsMap
        )
        {
            // Guid.Empty means the block was not filled, so a blank placeholder is printed.
            if (ticketGroupId == Guid.Empty)
                return "___";

            // All questions of a group share its ticket, so the first match in the map supplies
            // the name.
            var anyQuestion = questionsMap.Values.FirstOrDefault(q => q.TicketGroupId == ticketGroupId);
            if (anyQuestion == null || string.IsNullOrEmpty(anyQuestion.TicketName))
                return "___";

            // Names of up to 8 characters are kept as they are. Longer names lose the 7 characters
            // after the first one: "ABCDEFGHIJ" becomes "A" plus "IJ", which is "AIJ".
            return anyQuestion.TicketName.Length <= 8 ? anyQuestion.TicketName : anyQuestion.TicketName.Remove(1, 7);
        }

        /// <summary>
        /// Builds one student's exam sheet at the given size: four 50-unit text rows of personal
        /// and exam details, then the answer table in an auto-height fifth row.
        /// </summary>
        public FrameworkElement GenerateExamCard(Student curStudent, double width, double height)
        {
            Grid grid = new Grid();
            grid.Width = width;
            grid.Height = height;

            // The loop condition "<= 4" stops at five rows: index 0 to 3 for text, index 4 for the
            // table.
            while (grid.RowDefinitions.Count <= 4)
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            while(grid.ColumnDefinitions.Count<3)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            TextBlock block = GenerateUtils.GetTextBlock(Common.Language.Instance.Get("PrintForm.ReportTitle", "Экзаменационный лист. Теоретический экзамен"));
            block.FontSize = 20;
            grid.Children.Add(block);
            Grid.SetColumnSpan(block, 3);

            block = GenerateUtils.GetTextBlock(String.Format("{3}: {0} {1} {2}", curStudent.lastName, curStudent.firstName, curStudent.middleName,
                                                                            Common.Language.Instance.Get("PrintForm.ReportFio", "ФИО кандидата")));
            grid.Children.Add(block);
            block.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetColumnSpan(block, 2);
            Grid.SetRow(block, 1);

            // A missing birthday prints only the label followed by ": ".
            block = GenerateUtils.GetTextBlock(String.Format("{1}: {0}", (curStudent.birthday == null) ? "" : (curStudent.birthday.Value.ToShortDateString()),
                                                        Common.Language.Instance.Get("PrintForm.ReportBirthday", "Дата рождения")));
            grid.Children.Add(block);
            block.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetColumn(block, 2);
            Grid.SetRow(block, 1);

            block = GenerateUtils.GetTextBlock(String.Format("{1} {0}", ((String.IsNullOrEmpty(curStudent.jobPlace) ? String.Empty : curStudent.jobPlace)),
                                                            Common.Language.Instance.Get("PrintForm.JobPlace", "Место работы")));
            grid.Children.Add(block);
            block.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetColumnSpan(block, 2);
            Grid.SetRow(block, 2);

            // metodik values 2 to 5 each select one course caption; any other value leaves the
            // cell empty.
            block = GenerateUtils.GetTextBlock(CurrentExam.metodik == 2
                    ? Common.Language.Instance.Get("PrintStudentForm.DOPOG_M", "Опасные грузы: базовый курс")
                    : CurrentExam.metodik == 3
                        ? Common.Language.Instance.Get("PrintStudentForm.DOPOG_CISTERN_M", "Опасные грузы: спец. курс по перевозке грузов в цистернах")
                        : CurrentExam.metodik == 4
                            ? Common.Language.Instance.Get("PrintStudentForm.DOPOG_Class1", "Опасные грузы: спец. курс по перевозке грузов класса 1")
                            : CurrentExam.metodik == 5
                                ? Common.Language.Instance.Get("PrintStudentForm.DOPOG_Class7", "Опасные грузы: спец. курс по перевозке грузов класса 7")
                                : string.Empty);
            grid.Children.Add(block);
            block.TextAlignment = TextAlignment.Left;
            block.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetRow(block, 3);

            block = GenerateUtils.GetTextBlock(String.Format("{1}: {0}", curStudent.card_number,
                                                                            Common.Language.Instance.Get("PrintForm.ReportPersonalNumber", "Личный номер заявителя")));
            grid.Children.Add(block);
            block.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetRow(block, 3);
            Grid.SetColumn(block, 1);

            block = GenerateUtils.GetTextBlock(String.Format("{1}: {0}", CurrentExam.dt.ToShortDateString(), 
                                                                    Common.Language.Instance.Get("PrintForm.ReportDateExam", "Дата экзамена")));
            grid.Children.Add(block);
            block.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetRow(block, 3);
            Grid.SetColumn(block, 2);

            // The table spans all three columns. Row 4 is switched to Auto height so it grows to
            // the table's measured height instead of staying at 50.
            FrameworkElement examTable = GenerateExamCardTable(curStudent);
            grid.Children.Add(examTable);
            grid.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Auto);
            Grid.SetRow(examTable, 4);
            Grid.SetColumnSpan(examTable, 3);

            return grid;
        }

        /// <summary>
        /// Each protocol page goes into the target document in order, laid out 750 units wide.
        /// </summary>
        public override void AppendToDocument(FixedDocument doc)
        {
            GenerateProtokol(750).ForEach(
                (p) => { doc.Pages.Add(p); }
                );
        }

        /// <summary>
        /// Builds the protocol as one or more pages. The first page starts with the header grid and
        /// the column title; later pages repeat only the title. Student rows are added until a
        /// page's running height reaches 944, and the examiner footer goes on the last page.
        /// </summary>
        public List<PageContent> GenerateProtokol(double width)
        {
            List<PageContent> result = new List<PageContent>();

            Grid grid = new Grid();
            grid.Width = width;
            
            while (grid.RowDefinitions.Count < 8)
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

            // An explicit 200 height, smaller than the eight 30-unit rows, is the value the
            // pagination below counts for this header.
            grid.Height = 200;

            TextBlock block = GenerateUtils.GetTextBlock(Common.Language.Instance.Get("PrintForm.ReportProtocol", "ПРОТОКОЛ № ___"));
            block.FontSize = 20;
            grid.Children.Add(block);

            // Forms the date phrase as label, quoted day, genitive month name from MonthName, and
            // year.
            block = GenerateUtils.GetTextBlock(String.Format("{3} \"{0}\" {1} {2} г.", CurrentExam.dt.Day, MonthName(CurrentExam.dt.Month), CurrentExam.dt.Year,
                                                            Common.Language.Instance.Get("PrintForm.ReportSubTitle", "приема квалификационных экзаменов от")));
            grid.Children.Add(block);
            block.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetRow(block, 1);

            Border bor = GenerateUtils.GetNewBorder(CurrentExam.Instructor.WorkPlace);
            // Only a bottom edge is drawn, so the text sits on an underline with its caption in
            // the next row.
            bor.BorderThickness = new Thickness(0, 0, 0, 0.5);
            grid.Children.Add(bor);
            Grid.SetRow(bor, 2);

            block = GenerateUtils.GetTextBlock(Common.Language.Instance.Get("PrintForm.ReportInspectionOrg", "(наименование подразделения Госавтоинспекции)"));
            block.VerticalAlignment = VerticalAlignment.Top;
            grid.Children.Add(block);
            Grid.SetRow(block, 3);

            bor = GenerateUtils.GetNewBorder(String.Format("{0}, {1}, {2} {3} {4}",
                CurrentExam.Instructor.JobTitle, CurrentExam.Instructor.JobStatus,
                CurrentExam.Instructor.last_name, CurrentExam.Instructor.first_name, CurrentExam.Instructor.mid_name));
            bor.BorderThickness = new Thickness(0, 0, 0, 0.5);
            grid.Children.Add(bor);
            Grid.SetRow(bor, 4);

            block = GenerateUtils.GetTextBlock(Common.Language.Instance.Get("PrintForm.ReportSignInsertor", "экзаменатор (должность, звание, фамилия и.о.)"));
            block.VerticalAlignment = VerticalAlignment.Top;
            grid.Children.Add(block);
            Grid.SetRow(block, 5);

            // Each page holds a vertical stack; rows are appended to whichever stack belongs to
            // the current page.
            var stackPanel = new StackPanel { Orientation = Orientation.Vertical };
            stackPanel.Children.Add(grid);
            stackPanel.Children.Add(GetTitle());

            var pcontent = new PageContent();
            pcontent.Child = new FixedPage();
            pcontent.Child.Children.Add(stackPanel);
            FixedPage.SetTop(stackPanel, 20);
            FixedPage.SetLeft(stackPanel, 20);
            result.Add(pcontent);

            int index = 1;

            // The running height starts at 200 + 150 = 350 on the first page, since GetTitle
            // builds a fresh grid whose Height is 150.
            double currentSize = grid.Height;
            currentSize += GetTitle().Height;
            foreach (var student in this.CurrentExamStudents)
            {
                // The check runs before each row is added, so a page is closed only once its total
                // has reached 944 and its last row may extend past that mark. With rows at the 75
                // minimum, the first page takes 8 rows (350 + 8×75 = 950) and each later page
                // takes 11 (150 + 11×75 = 975).
                if (currentSize >= 944)
                {
                    stackPanel = new StackPanel { Orientation = Orientation.Vertical };
                    stackPanel.Children.Add(GetTitle());
                    pcontent = new PageContent();
                    pcontent.Child = new FixedPage();
                    pcontent.Child.Children.Add(stackPanel);
                    FixedPage.SetTop(stackPanel, 20);
                    FixedPage.SetLeft(stackPanel, 20);
                    result.Add(pcontent);
                    currentSize = GetTitle().Height;
                }

                var studentGrid = GetStudentRow(index, student);
                stackPanel.Children.Add(studentGrid);

                // Measuring with unbounded space yields the height the row needs; rows shorter
                // than 75 are still counted as 75.
                studentGrid.Measure(new Size(double.MaxValue, double.MaxValue));
                currentSize += (studentGrid.DesiredSize.Height < 75) ? 75 : studentGrid.DesiredSize.Height;

                // Numbering continues across pages, since index is not reset when a new page
                // starts.
                index++;
            }

            // The footer prints the examiner as last name followed by the initials. An initial is
            // printed only when the name part has more than one character; otherwise an empty
            // string appears before its dot.
            block = GenerateUtils.GetTextBlock(String.Format("{3} {0} {1}. {2}.", CurrentExam.Instructor.last_name,
                                                CurrentExam.Instructor.first_name.Length>1?CurrentExam.Instructor.first_name[0].ToString():"",
                                                CurrentExam.Instructor.mid_name.Length>1?CurrentExam.Instructor.mid_name[0].ToString():"",
                                                Common.Language.Instance.Get("PrintForm.ReportInspector", "Экзаменатор __________________")));
            block.Margin = new Thickness(20);
            block.HorizontalAlignment = HorizontalAlignment.Right;
            // stackPanel refers to the last page at this point, so the footer follows the final
            // student row and is not counted in the page height budget.
            stackPanel.Children.Add(block);

            return result;
        }
        /// <summary>
        /// Builds the three-row, 150-unit table header for the protocol. A new instance is created
        /// on every call, because a WPF element can sit in only one parent and each page needs its
        /// own copy.
        /// </summary>
        public FrameworkElement GetTitle()
        {
            Grid grid = new Grid();
            while (grid.ColumnDefinitions.Count < 11)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            while (grid.RowDefinitions.Count < 3)
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            grid.Height = 150;

            Border bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.NumberPP", "№ п/п"));
            grid.Children.Add(bor);
            Grid.SetRowSpan(bor, 3);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportFioStudent", "Фамилия, имя, отчество экзаменуемого"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 1);
            Grid.SetRowSpan(bor, 3);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportBirthdayStudent", "Число, месяц, год рождения"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 2);
            Grid.SetRowSpan(bor, 3);

            // For metodik 2 to 5 the column is headed as a training course; for other values it is
            // headed as a vehicle category, matching the cell text chosen in GetStudentRow.
            bor = GenerateUtils.GetNewBorder((CurrentExam.metodik == 2 || CurrentExam.metodik == 3 || CurrentExam.metodik == 4 || CurrentExam.metodik == 5)
                                                ? Common.Language.Instance.Get("PrintForm.ReportCourseTypeStudent", "Направление обучения")
                                                : Common.Language.Instance.Get("PrintForm.ReportCategoryTSStudent", "Категория ТС"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 3);
            Grid.SetRowSpan(bor, 3);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportEducationOrg", "Образовательное учреждение"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 4);
            Grid.SetRowSpan(bor, 3);

            // The results block covers columns 5 to 10. Row 1 splits it into the theory stage and
            // two practical stages of two columns each, and row 2 gives each stage a
            // first-or-repeat column and a pass-or-fail column.
            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportResultExam", "Результаты экзаменов"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 5);
            Grid.SetColumnSpan(bor, 6);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportTheory", "теоретический"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 5);
            Grid.SetRow(bor, 1);
            Grid.SetColumnSpan(bor, 2);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportPraktik1", "1 этап   практический"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 7);
            Grid.SetRow(bor, 1);
            Grid.SetColumnSpan(bor, 2);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportPraktik2", "2 этап   практический"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 9);
            Grid.SetRow(bor, 1);
            Grid.SetColumnSpan(bor, 2);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportFirstOrSecond", "первично или повторно"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 5);
            Grid.SetRow(bor, 2);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportDoneOrUndone", "сдал, не сдал"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 6);
            Grid.SetRow(bor, 2);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportFirstOrSecond", "первично или повторно"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 7);
            Grid.SetRow(bor, 2);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportDoneOrUndone", "сдал, не сдал"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 8);
            Grid.SetRow(bor, 2);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportFirstOrSecond", "первично или повторно"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 9);
            Grid.SetRow(bor, 2);

            bor = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("PrintForm.ReportDoneOrUndone", "сдал, не сдал"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 10);
            Grid.SetRow(bor, 2);

            // The widths add up to 752. GetStudentRow sets the same widths, so the student rows
            // line up with this header.
            grid.ColumnDefinitions[0].Width = new GridLength(22);
            grid.ColumnDefinitions[1].Width = new GridLength(132);
            grid.ColumnDefinitions[2].Width = new GridLength(70);
            grid.ColumnDefinitions[3].Width = new GridLength(68);
            grid.ColumnDefinitions[4].Width = new GridLength(142);
            grid.ColumnDefinitions[5].Width = new GridLength(58);
            grid.ColumnDefinitions[6].Width = new GridLength(48);
            grid.ColumnDefinitions[7].Width = new GridLength(58);
            grid.ColumnDefinitions[8].Width = new GridLength(48);
            grid.ColumnDefinitions[9].Width = new GridLength(58);
            grid.ColumnDefinitions[10].Width = new GridLength(48);

            return grid;
        }

        /// <summary>
        /// Builds one protocol row for a student: sequence number, name, birthday, course or
        /// category, school details, theory results, and four blank practical-stage cells. The grid
        /// has no fixed height and grows to fit its tallest cell.
        /// </summary>
        Grid GetStudentRow(int index, Student student)
        {
            Grid grid = new Grid();
            while (grid.ColumnDefinitions.Count < 11)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            Border bor = GenerateUtils.GetNewBorder(index.ToString());
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 0);

            // These must match the widths set in GetTitle, or the rows and the header drift apart.
            grid.ColumnDefinitions[0].Width = new GridLength(22);
            grid.ColumnDefinitions[1].Width = new GridLength(132);
            grid.ColumnDefinitions[2].Width = new GridLength(70);
            grid.ColumnDefinitions[3].Width = new GridLength(68);
            grid.ColumnDefinitions[4].Width = new GridLength(142);
            grid.ColumnDefinitions[5].Width = new GridLength(58);
            grid.ColumnDefinitions[6].Width = new GridLength(48);
            grid.ColumnDefinitions[7].Width = new GridLength(58);
            grid.ColumnDefinitions[8].Width = new GridLength(48);
            grid.ColumnDefinitions[9].Width = new GridLength(58);
            grid.ColumnDefinitions[10].Width = new GridLength(48);

            bor = GenerateUtils.GetNewBorder(student.lastName + " " + student.firstName + " " + student.middleName);
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 1);

            bor = GenerateUtils.GetNewBorder(student.birthday.HasValue ? student.birthday.Value.ToShortDateString() : "-");
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 2);

            // metodik 2 to 5 prints the course caption; any other value looks up the student's
            // category_type in Database.StudentCategories.
            bor = GenerateUtils.GetNewBorder((CurrentExam.metodik == 2 || CurrentExam.metodik == 3 || CurrentExam.metodik == 4 || CurrentExam.metodik == 5)
                                    ? (
                                        CurrentExam.metodik == 2
                                            ? Common.Language.Instance.Get("PrintStudentForm.DOPOG_M", "Опасные грузы: базовый курс")
                                            : CurrentExam.metodik == 3
                                                ? Common.Language.Instance.Get("PrintStudentForm.DOPOG_CISTERN_M", "Опасные грузы: спец. курс по перевозке грузов в цистернах")
                                                : CurrentExam.metodik == 4
                                                    ? Common.Language.Instance.Get("PrintStudentForm.DOPOG_Class1", "Опасные грузы: спец. курс по перевозке грузов класса 1")
                                                    : CurrentExam.metodik == 5
                                                        ? Common.Language.Instance.Get("PrintStudentForm.DOPOG_Class7", "Опасные грузы: спец. курс по перевозке грузов класса 7")
                                                        : string.Empty
                                    ) : NetExam.DB.Database.StudentCategories[student.category_type]);
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 3);

            // Licence details are added only when SchoolInfo.lic is non-empty. Otherwise prefix
            // keeps that empty or null value, and string concatenation adds nothing for it.
            string prefix = NetExam.DB.Database.SchoolInfo.lic;
            if(!String.IsNullOrEmpty(prefix))
            {
                // The code reads list[0] and list[1], so LisenceToArray must return at least two
                // elements whenever lic is set.
                string[] list = NetExam.DB.Database.LisenceToArray();
                
                prefix = String.Format(
                        "{2} {0} \n№ {1}",
                        list[0], list[1], 
                        Common.Language.Instance.Get("PrintForm.Lic", "Лиц:")
                    );
                
            }
            // The school cell stacks the school name, its INN and the optional licence line,
            // separated by line breaks.
            bor = GenerateUtils.GetNewBorder(
                        NetExam.DB.Database.SchoolInfo.name + "  \n" +
                        Common.Language.Instance.Get("PrintForm.Inn", "ИНН: ") + NetExam.DB.Database.SchoolInfo.inn + "\n " +
                        prefix
                    );
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 4);

            // The two theory columns come from Lesson.IsReexamination and from
            // Lesson.ExamIsCorrect with the same argument 1 that the exam sheet uses.
            bor = GenerateUtils.GetNewBorder(Lesson.IsReexamination(CurrentExam, student) ? Common.Language.Instance.Get("PrintForm.Second", "повторно") : Common.Language.Instance.Get("PrintForm.First", "первично"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 5);

            bor = GenerateUtils.GetNewBorder(Lesson.ExamIsCorrect(CurrentExam, student, 1) ? Common.Language.Instance.Get("PrintForm.Make", "сдал") : Common.Language.Instance.Get("PrintForm.Unmake", "не сдал"));
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 6);

            // The four practical-stage cells are left blank; the shown code writes no results into
            // them.
            bor = GenerateUtils.GetNewBorder("");
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 7);

            bor = GenerateUtils.GetNewBorder("");
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 8);

            bor = GenerateUtils.GetNewBorder("");
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 9);

            bor = GenerateUtils.GetNewBorder("");
            grid.Children.Add(bor);
            Grid.SetColumn(bor, 10);

            return grid;
        }

        /// <summary>
        /// Maps a month number from 1 to 12 to its localized name. The default strings are genitive
        /// month forms that suit the "day month year" phrase in the protocol subtitle.
        /// </summary>
        public string MonthName(int index)
        {
            switch (index)
            {
                case 1:
                    return Common.Language.Instance.Get("PrintForm.ReportMonth1", "января");
                case 2:
                    return Common.Language.Instance.Get("PrintForm.ReportMonth2", "февраля");
                case 3:
                    return Common.Language.Instance.Get("PrintForm.ReportMonth3", "марта");
                case 4:
                    return Common.Language.Instance.Get("PrintForm.ReportMonth4", "апреля");
                case 5:
                    return Common.Language.Instance.Get("PrintForm.ReportMonth5", "мая");
                case 6:
                    return Common.Language.Instance.Get("PrintForm.ReportMonth6", "июня");
                case 7:
                    return Common.Language.Instance.Get("PrintForm.ReportMonth7", "июля");
                case 8:
                    return Common.Language.Instance.Get("PrintForm.ReportMonth8", "августа");
                case 9:
                    return Common.Language.Instance.Get("PrintForm.ReportMonth9", "сентября");
                case 10:
                    return Common.Language.Instance.Get("PrintForm.ReportMonth10", "октября");
                case 11:
                    return Common.Language.Instance.Get("PrintForm.ReportMonth11", "ноября");
                case 12:
                    return Common.Language.Instance.Get("PrintForm.ReportMonth12", "декабря");
                // Any number outside 1 to 12 yields an empty name rather than an exception.
                default:
                    return "";
            }
        }
    }
}
