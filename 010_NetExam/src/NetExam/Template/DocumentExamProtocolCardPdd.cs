/*
 * Builds WPF print layouts for a theory exam: a per-candidate answer card grid, and a paginated
 * exam protocol that lists one row per archived result. The one-argument constructor only stores
 * the exam, which GenerateExamCardTable and GenerateExamCard read. The three-argument constructor
 * sets the protocol column widths and builds every protocol page at once through GenerateProtokol.
 * AppendToDocument then copies those finished pages into a FixedDocument. The two ExamIsCorrect
 * overloads hold the pass/fail rule: bonus questions decide on their own; otherwise the count of
 * distinct wrong main answers is checked against the exam's error limit.
 */
namespace NetExam.Template
{
    using NetExam.Controls.Lessons;
    using NetExam.DataAccess.DB.Entities;
    using static NetExam.DB.Database;
    using NetExam.Service;
    using System;
    using System.Data.Entity;
    using Common;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using SharedNetExam;

    /// <summary>
    /// Представляет документ "Протокол проведения экзаменов"
    /// </summary>
    public class DocumentExamProtocolCardPdd : DocumentTemplate, IDocumentExamProtocolCard
    {
        /// <summary>
        /// Set only by the one-argument constructor; GenerateExamCardTable and GenerateExamCard
        /// read it for the student's answers, ticket names, methodology and instructor name.
        /// </summary>
        private Exam CurrentExam;
        /// <summary>
        /// Filled once by GenerateProtokol in the three-argument constructor and handed out
        /// unchanged by AppendToDocument.
        /// </summary>
        private readonly List<PageContent> m_Pages;
        /// <summary>
        /// Widths of the eight protocol columns. Its count also sets the column count in GetTitle
        /// and GetStudentRow, so the header and every student row line up. It is assigned only in
        /// the three-argument constructor.
        /// </summary>
        private readonly List<int> m_collumnWidth;

        /// <summary>
        /// Конструктор документа (для старой модели печати).
        /// </summary>
        /// <param name="currentExam">Текущий экзамен.</param>
        public DocumentExamProtocolCardPdd(Exam currentExam)
        {
            CurrentExam = currentExam;
        }

        /// <summary>
        /// Генерация таблицы сводной экзаменационной картоки
        /// </summary>
        /// <param name="curStudent">Текущий кандидат для формирования карточки</param>
        /// <returns>Фрейморкэлемент (пустышка), получить коллбэком
        /// Событие, которое сработает после перерисовки объекта (контрола)</returns>
        public FrameworkElement GenerateExamCardTable(Student curStudent)
        {
            // Card layout: 9 rows and N + 3 columns, where N is the number of main answers.
            // Columns 0 and 1 hold labels, columns 2..N+1 hold one question each, and column N+2
            // is the signature column. Rows 1–4 hold question numbers, main answers and the two
            // bonus blocks. Rows 5–7 hold the matching correct-answer marks, and row 8 holds the
            // verdict.
            var grid = new Grid();

            Border border;

            var Block1TicketId = Guid.Empty;
            var Block2TicketId = Guid.Empty;

            // Получаем результаты для выбранного студента
            var studentAnswers = CurrentExam.ExamStudents
                .Where(q => q.Student.id == curStudent.id)
                .ToList();

            // Resolves each answer row to its question data once, keyed by the answer row id. The
            // loops below then look up OriginalNum and TicketGroupId without resolving them again.
            var questionsMap = studentAnswers.ToDictionary(
                s => s.id,
                NetExam.DB.Database.ResolveExamStudentQuestion);

            // Distinct ticket groups among the bonus answers, kept in order of first appearance.
            // Each group becomes one bonus block row on the card.
            var groupIds = studentAnswers
                .Where(q => q.isBonus)
                .Select(q => questionsMap[q.id].TicketGroupId)
                .Distinct()
                .ToList();

            // Количество основных (не дополнительных) ответов
            var totalBonusCount = studentAnswers.Where(q => !q.isBonus).Count();

            // totalBonusCount is computed from the answers that are not bonus, and it sets the
            // number of question columns. Block ids are assigned only when there are exactly one
            // or two groups. With zero groups, or for example three, both stay Guid.Empty, so rows
            // 3–4 stay blank and their labels show "___".
            if (groupIds.Count == 2)
            {
                Block1TicketId = groupIds[0];
                Block2TicketId = groupIds[1];
            }
            else if (groupIds.Count == 1)
            {
                Block1TicketId = groupIds[0];
            }

            // Если таблица изначально не содержит строк, добавляем их пока
            // количество строк не будет равно 9
            while (grid.RowDefinitions.Count < 9)
            {
                // MinHeight keeps empty rows visible; row 8 is later fixed at 60.
                grid.RowDefinitions.Add(new RowDefinition()
                {
                    MinHeight = 25
                });
            }

            // Если таблица изначально не содержит столбцов, добавляем их пока количество столбцов
            // не будет равно количеству основных вопросов + 3
            while (grid.ColumnDefinitions.Count < totalBonusCount + 3)
            {
                // Example: 20 main answers give 23 columns: two label columns, twenty question
                // columns and one signature column. The label and signature columns are given
                // fixed widths at the end.
                grid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    MinWidth = 5
                });
            }

            border = new Border();
            // Счетчик для определения номера колонки
            var index = 1;

            // Внешний цикл определяет номер строки
            for (var i = 1; i < 5; i++)
            {
                // index is declared outside the loop, so it has to be reset after each row (see
                // below). Question k is placed in column k + 1, so question 1 sits in column 2,
                // right after the two label columns.
                for (; index <= totalBonusCount; index++)
                {
                    border = null;
                    if (i == 1)
                    {
                        // Row 1 shows the 1-based question numbers.
                        border = GenerateUtils.GetNewBorder(index.ToString());
                    }

                    if (i == 2)
                    {
                        // Matches the main answer whose zero-based OriginalNum equals index − 1.
                        // Because First is used, every one of the N positions must have a main
                        // answer row, or InvalidOperationException is thrown.
                        var answer = studentAnswers.Where(s => (!s.isBonus && questionsMap[s.id].OriginalNum == index - 1)).First();

                        // В случае если ответ не был дан, отображаем прочерк
                        if (string.IsNullOrEmpty(answer.answerNumber))
                        {
                            // An empty answerNumber means no answer was chosen, and the cell shows
                            // a dash.
                            border = GenerateUtils.GetNewBorder("-");
                        }
                        else
                        {
                            // The stored answer number goes through GenerateUtils.Inc before it is
                            // displayed.
                            border = GenerateUtils.GetNewBorder(GenerateUtils.Inc(answer.answerNumber));
                        }
                        Border textBlockCorrectAnswers;

                        // The marks cell goes in row i + 3, which is row 5 for main answers. A
                        // correct answer leaves it blank; a wrong one shows the correct answer
                        // numbers directly under the mistake.
                        if (answer.isCorrect)
                        {
                            textBlockCorrectAnswers = GenerateUtils.GetNewBorder(string.Empty);
                        }
                        else
                        {
                            textBlockCorrectAnswers = GenerateUtils.GetNewBorder(NetExam.DB.Database.GetCorrectAnswerNumbers(answer));
                        }
                        grid.Children.Add(textBlockCorrectAnswers);
                        Grid.SetRow(textBlockCorrectAnswers, i + 3);
                        Grid.SetColumn(textBlockCorrectAnswers, index + 1);
                    }

                    if (i == 3)
                    {
                        // Only done when block 1 has a ticket group. FirstOrDefault is used
                        // because a bonus block can have fewer questions than there are main
                        // columns.
                        if (Block1TicketId != Guid.Empty)
                        {
                            var answer = studentAnswers.Where(s => (s.isBonus && questionsMap[s.id].OriginalNum == index - 1 && questionsMap[s.id].TicketGroupId == Block1TicketId)).FirstOrDefault();
                            if (answer == null)
                            {
                                // No bonus answer exists at this position: both the answer cell
                                // and its marks cell in row 6 get empty borders, so the grid lines
                                // stay continuous.
                                border = GenerateUtils.GetNewBorder(string.Empty);
                                var border0 = GenerateUtils.GetNewBorder(string.Empty);
                                grid.Children.Add(border0);
                                Grid.SetRow(border0, i + 3);
                                Grid.SetColumn(border0, index + 1);
                            }
                            else if (answer != null)
                            {
                                if (string.IsNullOrEmpty(answer.answerNumber))
                                {
                                    border = GenerateUtils.GetNewBorder("-");
                                }
                                else
                                {
                                    border = GenerateUtils.GetNewBorder(GenerateUtils.Inc(answer.answerNumber));
                                }
                                Border textBlockCorrectAnswers;
                                // Same marking rule as the main row, written to row 6: wrong
                                // answers show the correct numbers, right ones stay blank.
                                if (!answer.isCorrect)
                                {
                                    textBlockCorrectAnswers = GenerateUtils.GetNewBorder(NetExam.DB.Database.GetCorrectAnswerNumbers(answer));
                                }
                                else
                                {
                                    textBlockCorrectAnswers = GenerateUtils.GetNewBorder(string.Empty);
                                }
                                grid.Children.Add(textBlockCorrectAnswers);
                                Grid.SetRow(textBlockCorrectAnswers, i + 3);
                                Grid.SetColumn(textBlockCorrectAnswers, index + 1);
                            }
                        }
                        else
                        {
                            // Block 1 is unassigned: rows 3 and 6 get empty bordered cells across
                            // every question column.
                            border = GenerateUtils.GetNewBorder(string.Empty);
                            var border1 = GenerateUtils.GetNewBorder(string.Empty);
                            grid.Children.Add(border1);
                            Grid.SetRow(border1, i + 3);
                            Grid.SetColumn(border1, index + 1);
                        }
                    }

                    if (i == 4)
                    {
                        // Mirrors block 1 for the second ticket group, using answer row 4 and
                        // marks row 7.
                        if (Block2TicketId != Guid.Empty)
                        {
                            var answer = studentAnswers.Where(s => (s.isBonus && questionsMap[s.id].OriginalNum == index - 1 && questionsMap[s.id].TicketGroupId == Block2TicketId)).FirstOrDefault();
                            if (answer == null)
                            {
                                border = GenerateUtils.GetNewBorder(string.Empty);
                                var border0 = GenerateUtils.GetNewBorder(string.Empty);
                                grid.Children.Add(border0);
                                Grid.SetRow(border0, i + 3);
                                Grid.SetColumn(border0, index + 1);
                            }
                            else if (answer != null)
                            {
                                if (string.IsNullOrEmpty(answer.answerNumber))
                                {
                                    border = GenerateUtils.GetNewBorder("-");
                                }
                                else
                                {
                                    border = GenerateUtils.GetNewBorder(GenerateUtils.Inc(answer.answerNumber));
                                }
                                Border textBlockCorrectAnswers;
                                if (!answer.isCorrect)
                                {
                                    textBlockCorrectAnswers = GenerateUtils.GetNewBorder(NetExam.DB.Database.GetCorrectAnswerNumbers(answer));
                                }
                                else
                                {
                                    textBlockCorrectAnswers = GenerateUtils.GetNewBorder(string.Empty);
                                }
                                grid.Children.Add(textBlockCorrectAnswers);
                                Grid.SetRow(textBlockCorrectAnswers, i + 3);
                                Grid.SetColumn(textBlockCorrectAnswers, index + 1);
                            }
                        }
                        else
                        {
                            border = GenerateUtils.GetNewBorder(string.Empty);
                            var border1 = GenerateUtils.GetNewBorder(string.Empty);
                            grid.Children.Add(border1);
                            Grid.SetRow(border1, i + 3);
                            Grid.SetColumn(border1, index + 1);
                        }
                    }

                    // Ensures every cell in rows 1–4 gets a border even if no branch above
                    // produced one.
                    if (border == null)
                    {
                        border = GenerateUtils.GetNewBorder(string.Empty);
                    }

                    grid.Children.Add(border);

                    // The answer or number cell goes in row i. Any marks cell was already placed
                    // in row i + 3 above.
                    Grid.SetRow(border, i);
                    Grid.SetColumn(border, index + 1);
                }

                // Without this reset, index would stay at N + 1 after row 1, and rows 2–4 would
                // receive no cells.
                index = 1;
            }

            // The "{1} {0}" format puts the localized label before the value, giving "Билет №
            // <name>". The ticket for the main part comes from Lesson.ExtractTicketName, with the
            // exam's metodik cast to the methodology enum. This cell spans columns 0–1 and rows
            // 0–1.
            border = GenerateUtils.GetNewBorder(string.Format("{1} {0}",
                Lesson.ExtractTicketName(CurrentExam, curStudent, 1, (e_test_procedures)CurrentExam.metodik), Language.Instance.Get("PrintForm.ReportBiletNumber", "Билет №")));
            grid.Children.Add(border);
            Grid.SetColumnSpan(border, 2);
            Grid.SetRowSpan(border, 2);

            // Row 2 label spanning both label columns, next to the main answers.
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номера ответа"));
            grid.Children.Add(border);
            Grid.SetColumnSpan(border, 2);
            Grid.SetRow(border, 2);

            // Spans rows 3–4 in column 0. Column 1 beside it holds each block's own ticket name.
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportExtensionQuestion", "Дополни- тельные вопросы"));
            grid.Children.Add(border);
            Grid.SetRowSpan(border, 2);
            Grid.SetRow(border, 3);

            // GetBonusTicketName returns "___" when block 1 has no group, so the label row is
            // still printed.
            border = GenerateUtils.GetNewBorder(string.Format("{1} {0}",
                GetBonusTicketName(Block1TicketId, questionsMap), Language.Instance.Get("PrintForm.ReportBiletNumber", "Билет №")));
            grid.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, 3);

            border = GenerateUtils.GetNewBorder(string.Format("{1} {0}",
                GetBonusTicketName(Block2TicketId, questionsMap), Language.Instance.Get("PrintForm.ReportBiletNumber", "Билет №")));
            grid.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, 4);

            // Spans rows 5–7 in both label columns, alongside the correct-answer marks written by
            // the loop.
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            grid.Children.Add(border);
            Grid.SetColumnSpan(border, 2);
            Grid.SetRow(border, 5);
            Grid.SetRowSpan(border, 3);

            // Header in row 0 over the question columns 2..N+1.
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberQuestions", "Номера вопросов"));
            grid.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetColumnSpan(border, totalBonusCount);

            // The signature header occupies rows 0–1 of the last column. The empty border placed
            // next spans rows 2–7 below it as blank space.
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportSign", "Подпись кандидата в водители"));
            grid.Children.Add(border);
            Grid.SetColumn(border, totalBonusCount + 2);
            Grid.SetRowSpan(border, 2);
            grid.ColumnDefinitions[totalBonusCount + 2].Width = new GridLength(0, GridUnitType.Auto);

            border = GenerateUtils.GetNewBorder(string.Empty);
            grid.Children.Add(border);
            Grid.SetColumn(border, totalBonusCount + 2);
            Grid.SetRowSpan(border, 7 - 1);
            Grid.SetRow(border, 2);
            grid.ColumnDefinitions[totalBonusCount + 2].Width = new GridLength(0, GridUnitType.Auto);

            // Row 8 label; the verdict cell follows to its right.
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportTotalSign", "Итоговая оценка, подпись, фамилия экзаменатора"));
            grid.Children.Add(border);
            Grid.SetRow(border, 8);
            Grid.SetColumnSpan(border, 2);

            // Verdict text: "Сдал" or "Не сдал", decided by Lesson.ExamIsCorrect, followed by the
            // instructor's last, first and middle names. It spans N + 1 columns starting at column
            // 2, so it also covers the signature column.
            border = GenerateUtils.GetNewBorder(string.Format("{0}. {1}",
                                                                Lesson.ExamIsCorrect(CurrentExam, curStudent) ? Language.Instance.Get("PrintForm.ReportDone", "Сдал") : Language.Instance.Get("PrintForm.ReportUnDone", "Не сдал"),
                                                                string.Format("{0} {1} {2}", CurrentExam.Instructor.last_name, CurrentExam.Instructor.first_name, CurrentExam.Instructor.mid_name)));
            
            
            grid.Children.Add(border);
            Grid.SetRow(border, 8);
            Grid.SetColumn(border, 2);
            Grid.SetColumnSpan(border, totalBonusCount + 1);
            // Final fixed sizes: 80 for each label column, 90 for the signature column, 60 for the
            // verdict row. The question columns keep the default star width and share the
            // remaining space, down to their 5 minimum.
            grid.ColumnDefinitions[0].Width = new GridLength(80);
            grid.ColumnDefinitions[1].Width = new GridLength(80);
            grid.RowDefinitions[8].Height = new GridLength(60);
            grid.ColumnDefinitions[totalBonusCount + 2].Width = new GridLength(90);
            // Wraps the grid in a 0.5-thick black outer line.
            var result = new Border
            {
                Child = grid,
                BorderThickness = new Thickness(0.5),
                BorderBrush = Brushes.Black
            };
            return result;
        }

        /// <summary>
        /// Возвращает имя билета или принцип составления билета
        /// </summary>
        /// <param name="ticketGroupId">ID группы билета</param>
        /// <param name="questionsMap">Словарь вопросов</param>
        /// <returns>Имя билета или "___"</returns>
        private static string GetBonusTicketName(Guid ticketGroupId, IDictionary<Guid, ResolvedExamStudentQuestion> questionsMap)
        {
            // An unassigned block (Guid.Empty) prints the "___" placeholder instead of a ticket
            // name.
            if (ticketGroupId == Guid.Empty)
            {
                return "___";
            }

            // Uses the first question found in that group. Names longer than 8 characters keep
            // their first character plus everything from index 8 on; for example, a 10-character
            // "ABCDEFGHIJ" becomes "AIJ". Names of 8 or fewer characters are returned unchanged.
            var question = questionsMap.Values.FirstOrDefault(q => q.TicketGroupId == ticketGroupId);
            if (question == null || string.IsNullOrEmpty(question.TicketName))
            {
                return "___";
            }

            // Так как названия формируются жестко (8 символов) - Первая цифра - номер темы, последняя 6 Номер билета в теме
            return question.TicketName.Length > 8 ? question.TicketName.Remove(1, 7) : question.TicketName;
        }

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="examArchive"></param>
        /// <param name="examsArchives"></param>
        /// <param name="currentExam"></param>
        public DocumentExamProtocolCardPdd(ExamArchive examArchive, IEnumerable<Exam> examsArchives, Exam currentExam)
        {
            // The eight widths add up to 701 units: 27+142+72+142+106+53+106+53. They must be set
            // before GenerateProtokol runs, because GetTitle and GetStudentRow read them.
            m_collumnWidth = new List<int> { 27, 142, 72, 142, 106, 53, 106, 53 };
            // All pages are built here, at construction time, so AppendToDocument does no layout
            // work.
            m_Pages = GenerateProtokol(examArchive, examsArchives, currentExam);
        }

        /// <summary>
        /// Добавление страниц в документ.
        /// </summary>
        /// <param name="doc">Документ, в который добавляются страницы.</param>
        public override void AppendToDocument(FixedDocument doc)
        {
            // Copies the prebuilt pages into the document in the order they were built.
            foreach (var page in m_Pages)
            {
                doc.Pages.Add(page);
            }
        }

        /// <summary>
        /// Создает по предыдущим результатам сдачи экзамена готовый к печати
        /// протокол проведения экзамена по ПДД.
        /// </summary>
        /// <param name="examArchive">Результат сдачи экзамена за сегодняшней день по указанным условиям.</param>
        /// <param name="examList">Результаты сдачи экзаменов за сегодняшней день по критериям.</param>
        /// <param name="currentExam">Текущий сдаваемый экзамен</param>
        /// <returns>Протокол проведения экзамена.</returns>
        // ReSharper disable once MethodTooLong
        public List<PageContent> GenerateProtokol(ExamArchive examArchive, IEnumerable<Exam> examList, Exam currentExam)
        {
            // Builds the first page's header block and the column titles, then adds one measured
            // row per archived result, starting a new page when the running height reaches 950.
            // The inspector footer goes on the last page.
            var pages = new List<PageContent>();

            var grid = new Grid();
            // Eight auto-height rows; the header uses rows 0 through 4.
            while (grid.RowDefinitions.Count < 8)
            {
                var row = new RowDefinition { Height = GridLength.Auto };
                grid.RowDefinitions.Add(row);
            }
            
            // This fixed height also seeds the running page height below.
            grid.Height = 130;
            TextBlock text;
            // Protocol title in row 0, with the first-page variant adding a leading line break.
            text = ProtocolName(true);
            grid.Children.Add(text);


            // Exam date with the day in quotes, the month word from MonthName, and the year
            // followed by "г.".
            text =
              GenerateUtils.GetTextBlock($"\"{currentExam.dt.Day}\" {MonthName(currentExam.dt.Month)} {currentExam.dt.Year} г.");
            text.FontSize = 14;
            grid.Children.Add(text);
            text.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetRow(text, 1);

            // Only the bottom edge is drawn, which underlines the workplace name. The leading
            // newline pushes the text down onto that line, and long names are cut off with an
            // ellipsis.
            Border border = GenerateUtils.GetNewBorder("\n" + examArchive.Workplace);
            border.BorderThickness = new Thickness(0, 0, 0, .5);
            ((TextBlock)border.Child).FontSize = 11;
            ((TextBlock)border.Child).TextTrimming = TextTrimming.CharacterEllipsis;
            grid.Children.Add(border);
            Grid.SetRow(border, 2);

            // Caption printed under the underlined workplace name.
            text = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportInspectionOrg", "(наименование подразделения Госавтоинспекции)"));
            text.VerticalAlignment = VerticalAlignment.Top;
            text.FontSize = 11;
            grid.Children.Add(text);
            Grid.SetRow(text, 3);

            // Blank lines that add vertical space before the table.
            text = GenerateUtils.GetTextBlock("\n\n");
            text.VerticalAlignment = VerticalAlignment.Top;
            text.FontSize = 11;
            grid.Children.Add(text);
            Grid.SetRow(text, 4);

            /* StackPanel */
            var sp = new StackPanel() {Orientation = Orientation.Vertical};

            // First page stack: header block, column titles, then the student rows appended in the
            // loop below.
            sp.Children.Add(grid);

            sp.Children.Add(GetTitle());

            // Each page is a FixedPage holding one vertical stack.
            var pageContent = new PageContent {Child = new FixedPage()};
            pageContent.Child.Children.Add(sp);
            
            // Every page uses these same top and left offsets for its stack.
            FixedPage.SetTop(sp, 20);
            
            FixedPage.SetLeft(sp, 75.5905511811024);

            
            // Rows come from the ExamArchives of all exams in examList, flattened in enumeration
            // order. The examArchive parameter is used only for the header workplace and the
            // footer.
            List<ExamArchive> examList2 = examList.SelectMany(exam => exam.ExamArchives).ToList();

            pages.Add(pageContent);

            var index = 1; // Номер для строки (студента) в списке
            // The running height starts at 130 + 160 − 50 = 240, the header block plus the title
            // grid minus 50.
            double currentHeightX2 = grid.Height + GetTitle().Height - 50;
            foreach (var archive in examList2)
            {
                var sr = GetStudentRow(index, archive);
                
                // Measuring with unbounded size gives each row's natural height, which is needed
                // before deciding where it goes.
                sr.Measure(new Size(double.MaxValue, double.MaxValue));
                currentHeightX2 += sr.DesiredSize.Height;
                // Example with 40-unit rows: 240 + 17×40 = 920 stays below 950, but the 18th row
                // reaches 960. A new page is therefore started, and that row becomes the new
                // page's first row.
                if (currentHeightX2 >= 950)
                {
                    sp = new StackPanel() { Orientation = Orientation.Vertical };

                    // Later pages repeat the title, with the trailing-break variant, and the
                    // column titles, but not the date or workplace.
                    sp.Children.Add(ProtocolName(false));
                    sp.Children.Add(GetTitle());

                    pageContent = new PageContent { Child = new FixedPage() };
                    pageContent.Child.Children.Add(sp);

                    FixedPage.SetTop(sp, 20);
                    FixedPage.SetLeft(sp, 75.5905511811024);

                    pages.Add(pageContent);

                    // The new page starts from the title height plus 20 plus the row that
                    // triggered the break. That row's height is counted here because it is added
                    // just below.
                    currentHeightX2 = GetTitle().Height + 20 + sr.DesiredSize.Height;
                }
                // The row always goes into the current page's stack, and the row number keeps
                // counting across pages.
                sp.Children.Add(sr);
                index++;
            }
            
            // The footer goes after the last row on the last page. Its height is not counted in
            // the page height check.
            var footerGrid = GetFooterInspector(examArchive, true);
            footerGrid.Margin = new Thickness(0, 40, 0, 0);
            sp.Children.Add(footerGrid);
            
            return pages;
        }

        /// <summary>
        /// On the first page the newline comes before the title; on later pages it comes after,
        /// separating the title from the column headers.
        /// </summary>
        private TextBlock ProtocolName(bool isFirst)
        {
            string n = isFirst ? "\n" : "";
            string k = isFirst ? "" : "\n";
            
            var t = GenerateUtils.GetTextBlock(n + Language.Instance.Get("DocumentExamProtocolCard.ReportProtocol", "ПРОТОКОЛ ПРОВЕДЕНИЯ ЭКЗАМЕНОВ N ____") + k);

            t.FontSize = 14;

            return t;
        }

        /// <summary>
        /// Builds the three-row column header: two 65-high rows of caption text and a 30-high row
        /// numbering the columns 1..8. The fixed height of 160 is also used for page height
        /// accounting in GenerateProtokol.
        /// </summary>
        private FrameworkElement GetTitle()
        {
            var newGrid = new Grid();
            while (newGrid.ColumnDefinitions.Count < m_collumnWidth.Count)
            {
                newGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            while (newGrid.RowDefinitions.Count < 3)
            {
                newGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(65)
                });
            }

            newGrid.RowDefinitions[2].Height = new GridLength(30);
            newGrid.Height = 160;
            // Columns 0–3 span both caption rows. Columns 4–5 and 6–7 instead share a group title
            // in row 0, with sub-captions in row 1.
            Border border = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.SubParamNo", "N п/п"));
            newGrid.Children.Add(border);
            Grid.SetRowSpan(border, 2);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportFioStudentAndBirsdayNew", "Фамилия, Имя, Отчество (при наличии), дата рождения"));
            newGrid.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRowSpan(border, 2);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportCategoryTSStudentNew", "Категория или подкатегория транспортного средства (тип трансмиссии)"));
            newGrid.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRowSpan(border, 2);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentExamProtocolCard.ReportEducationOrg", "Документ о квалификации или иностранное водительское удостоверение"));
            newGrid.Children.Add(border);
            Grid.SetColumn(border, 3);
            Grid.SetRowSpan(border, 2);

            // The theory group title spans columns 4–5, above the attempt/examiner and result
            // sub-captions.
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentExamProtocolCard.ReportTheory", "Теоретический экзамен"));
            newGrid.Children.Add(border);
            Grid.SetColumn(border, 4);
            Grid.SetRow(border, 0);
            Grid.SetColumnSpan(border, 2);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportFirstOrSecondAttemptNumber", "первично или повторно, N попытки, инициалы, фамилия экзаменатора"));
            newGrid.Children.Add(border);
            Grid.SetColumn(border, 4);
            Grid.SetRow(border, 1);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportDoneOr", "сдал,") + "\n" + Language.Instance.Get("PrintForm.ReportUndone", "не сдал"));
            newGrid.Children.Add(border);
            Grid.SetColumn(border, 5);
            Grid.SetRow(border, 1);

            // The practical exam group spans columns 6–7 and uses the same sub-captions as the
            // theory group.
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportPraktik.First.New", "Практический экзамен"));
            newGrid.Children.Add(border);
            Grid.SetColumn(border, 6);
            Grid.SetRow(border, 0);
            Grid.SetColumnSpan(border, 2);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportFirstOrSecondAttemptNumber", "первично или повторно, N попытки, инициалы, фамилия экзаменатора"));
            newGrid.Children.Add(border);
            Grid.SetColumn(border, 6);
            Grid.SetRow(border, 1);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportDoneOr", "сдал,") + "\n" + Language.Instance.Get("PrintForm.ReportUndone", "не сдал"));
            newGrid.Children.Add(border);
            Grid.SetColumn(border, 7);
            Grid.SetRow(border, 1);


            // Row 2 numbers the columns from 1 up to the width count, one cell per column.
            for (var k = 1; k <= m_collumnWidth.Count; k++)
            {
                border = GenerateUtils.GetNewBorder(k.ToString());
                newGrid.Children.Add(border);
                Grid.SetColumn(border, k - 1);
                Grid.SetRow(border, 2);
            }

            // Applies the fixed widths so these headers align with the rows from GetStudentRow.
            for (var j = 0; j < m_collumnWidth.Count; j++)
            {
                newGrid.ColumnDefinitions[j].Width = new GridLength(m_collumnWidth[j]);
            }
            return newGrid;
        }

        /// <summary>
        /// Exams whose instructor has the Exam access level and that have at least one ExamStudent
        /// row, newest first. Each enumeration runs the query against the database again.
        /// </summary>
        private IEnumerable<Exam> Exams
        {
            get
            {
                return DB.Database.Entity.Exam
                    .Where(e => e.Instructor.UserType == AuthAccessLevel.Exam && e.ExamStudents.Any())
                    .OrderByDescending(e => e.dt);
            }
        }

        /// <summary>
        /// Экзамен сдан?
        /// </summary>
        /// <param name="exam">Экзамен.</param>
        /// <param name="student"></param>
        /// <param name="testingNum">Номер попытки</param>
        /// <returns>Сдал ли кандидат экзамен?</returns>
        public bool ExamIsCorrect(Exam exam, Student student, int testingNum = 1)
        {
            // Loads the student's answer rows for this exam and attempt number from the database,
            // then applies the rule in the list overload.
            var q = DB.Database.Entity.ExamStudents
                .Where(x => x.exam_id == exam.id && x.student_id == student.id && x.testing_num == testingNum)
                .ToList();

            return ExamIsCorrect(q, exam);
        }

        /// <summary>
        /// Сдал ли кандидат экзамен?
        /// </summary>
        /// <param name="examStudents"></param>
        /// <param name="exam"></param>
        /// <returns>Сдал ли кандидат экзамен?.</returns>
        public bool ExamIsCorrect(IList<ExamStudent> examStudents, Exam exam)
        {
            // If any bonus rows exist, only the bonus answers count: the exam is passed only when
            // no distinct bonus answer is wrong. Main-part mistakes are not checked on this path.
            if (examStudents.Any(e => e.isBonus))
            {
                return examStudents.Where(s => s.isBonus).Distinct(new ExamAnswerEqualityComparer()).Count(e => !e.isCorrect) == 0;
            }

            // Under the tpPDD methodology the wrong count must be strictly below errorCount. For
            // example, with errorCount 2, two wrong answers fail here.
            if (exam.metodik == (short)e_test_procedures.tpPDD || exam.metodik == (int)e_test_procedures.tpPDD)
            {
                return examStudents.Where(s => !s.isBonus).Distinct(new ExamAnswerEqualityComparer()).Count(s => !s.isCorrect) < exam.errorCount;
            }
            // Under other methodologies reaching the limit still passes: with errorCount 2, two
            // wrong answers pass.
            return examStudents.Where(s => !s.isBonus).Distinct(new ExamAnswerEqualityComparer()).Count(s => !s.isCorrect) <= exam.errorCount;
        }

        /// <summary>
        /// Создает строку с информацией о студенте, сдававшем данный экзамен.
        /// </summary>
        /// <param name="index">Номер строки</param>
        /// <param name="examArchive">Архив результата экзамена для строки.</param>
        /// <returns>Строка таблицы со студентом для печати протокола проведения экзамена.</returns>
        private Grid GetStudentRow(int index, ExamArchive examArchive)
        {
            // One protocol row using the same eight widths as GetTitle, so its cells line up under
            // the headers.
            var grid = new Grid();
            while (grid.ColumnDefinitions.Count < m_collumnWidth.Count)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            // The row number is formatted with the invariant culture.
            Border border = GenerateUtils.GetNewBorder(index.ToString(CultureInfo.InvariantCulture));
            grid.Children.Add(border);
            Grid.SetColumn(border, 0);

            for (var i = 0; i < m_collumnWidth.Count; i++)
            {
                grid.ColumnDefinitions[i].Width = new GridLength(m_collumnWidth[i]);
            }

            // The birthday is formatted as a short date in the current culture. A null birthday
            // leaves just the name followed by a space.
            border = GenerateUtils.GetNewBorder(examArchive.StudentDisplayName + " " + (examArchive.Birthday?.ToShortDateString() ?? ""));
            ((TextBlock)border.Child).TextAlignment = TextAlignment.Left;
            ((TextBlock)border.Child).Margin = new Thickness(5);
            grid.Children.Add(border);
            Grid.SetColumn(border, 1);

            // The category code is mapped to display text through the StudentCategories lookup.
            border = GenerateUtils.GetNewBorder(DB.Database.StudentCategories[examArchive.Category]);
            grid.Children.Add(border);
            Grid.SetColumn(border, 2);

            var textBlockLicense = examArchive.SchoolLic;
            if (textBlockLicense == null || textBlockLicense.Trim() == ";")
            {
                textBlockLicense = string.Empty;
            }
            if (!string.IsNullOrEmpty(textBlockLicense) && DB.Database.SchoolInfo.inn.Length == 2)
            {
                textBlockLicense = string.Format("{1} {0} № {0}", DB.Database.SchoolInfo.inn, Language.Instance.Get("PrintForm.Lic", "Лиц:"));
            }


            // The qualification-document column is printed blank.
            border = GenerateUtils.GetNewBorder("");
            grid.Children.Add(border);
            Grid.SetColumn(border, 3);

            // Attempts above 1 print "повторно", otherwise "первично", followed by the inspector's
            // short name two lines below.
            var textBlockAttempt = examArchive.Attempt > 1 ? Language.Instance.Get("PrintForm.Second", "повторно") : Language.Instance.Get("PrintForm.First", "первично");
            var textBlockInspector = examArchive.InspectorDisplayShortName;
            border = GenerateUtils.GetNewBorder(textBlockAttempt + "\n\n" + textBlockInspector);
            grid.Children.Add(border);
            Grid.SetColumn(border, 4);

            // The theory result comes straight from the archived Result flag.
            border = GenerateUtils.GetNewBorder(examArchive.Result ? Language.Instance.Get("PrintForm.Make", "Cдал") : Language.Instance.Get("PrintForm.ReportUnDone", "Не сдал"));
            grid.Children.Add(border);
            Grid.SetColumn(border, 5);

            // Both practical exam columns are left as empty bordered cells.
            border = GenerateUtils.GetNewBorder("");
            grid.Children.Add(border);
            Grid.SetColumn(border, 6);

            border = GenerateUtils.GetNewBorder("");
            grid.Children.Add(border);
            Grid.SetColumn(border, 7);

            return grid;
        }

        /// <summary>
        /// Maps a month number 1–12 to its localized month word as used in the protocol date line.
        /// </summary>
        private string MonthName(int index)
        {
            switch (index)
            {
                case 1:
                    return Language.Instance.Get("PrintForm.ReportMonth1", "января");
                case 2:
                    return Language.Instance.Get("PrintForm.ReportMonth2", "февраля");
                case 3:
                    return Language.Instance.Get("PrintForm.ReportMonth3", "марта");
                case 4:
                    return Language.Instance.Get("PrintForm.ReportMonth4", "апреля");
                case 5:
                    return Language.Instance.Get("PrintForm.ReportMonth5", "мая");
                case 6:
                    return Language.Instance.Get("PrintForm.ReportMonth6", "июня");
                case 7:
                    return Language.Instance.Get("PrintForm.ReportMonth7", "июля");
                case 8:
                    return Language.Instance.Get("PrintForm.ReportMonth8", "августа");
                case 9:
                    return Language.Instance.Get("PrintForm.ReportMonth9", "сентября");
                case 10:
                    return Language.Instance.Get("PrintForm.ReportMonth10", "октября");
                case 11:
                    return Language.Instance.Get("PrintForm.ReportMonth11", "ноября");
                case 12:
                    return Language.Instance.Get("PrintForm.ReportMonth12", "декабря");
                // Any number outside 1–12 gives an empty string, so the date line simply has no
                // month word.
                default:
                    return "";

            }
        }

        /// <summary>
        /// Генерация фе отображения экзаменационной карточки
        /// </summary>
        /// <param name="curStudent">Текущий кандидат</param>
        /// <param name="width">Ширина</param>
        /// <param name="height">Высота</param>
        /// <returns>Фе</returns>
        public FrameworkElement GenerateExamCard(Student curStudent, double width, double height)
        {
            // Delegates the card to DocumentExamCardRegulation, built from the archive that
            // ExamService returns for the stored exam and this student, with the given size and
            // false as the last argument.
            var doc = new DocumentExamCardRegulation(ExamService.GetExamArchive(CurrentExam, curStudent), width, height, false);
            return doc.GetFrameworkElement();
        }
    }
}
