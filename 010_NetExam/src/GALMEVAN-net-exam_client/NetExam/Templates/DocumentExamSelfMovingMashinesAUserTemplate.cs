/*
 * Builds one printable qualification exam protocol card for a single candidate as a WPF grid, and
 * adds it to a fixed document as its own page. The constructor builds the card once;
 * AppendToDocument only places that finished element on a new page. GenerateTheoryCard lays out
 * the header, the candidate rows and the signature rows. It delegates the protocol table to
 * GenerateTheoryTable, which finds the candidate's sibling archive entries in the same exam and
 * draws a two-row block per test type through GenerateTableRowsOfExam. Pass/fail text built by the
 * table comes back through an out parameter into the final-grade row. GetAnswerList supplies the
 * ordered answers used both to count answer cells and to fill them.
 */
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Dorleria.NetExam.Templates
{
    /// <summary>
    /// Produces a card from an archive entry, where the entry identifies the student and the parent
    /// exam whose other entries are also read.
    /// </summary>
    class DocumentExamSelfMovingMashinesAUserTemplate : IDocumentGenerator
    {
        /// <summary>
        /// Built once in the constructor and reused by every AppendToDocument call.
        /// </summary>
        protected FrameworkElement PracticeCard;
        /// <summary>
        /// The candidate's entry; its Exam and Student are used to find the other test-type entries
        /// for the protocol.
        /// </summary>
        protected ExamArchiveEntry ExamArchive;
        public string CategoryName { get; }
        
        public DocumentExamSelfMovingMashinesAUserTemplate(ExamArchiveEntry examArchive, string categoryName, double width, double height)
        {
            CategoryName = categoryName;
            ExamArchive = examArchive;
            // Must run after both assignments above, because card generation reads CategoryName
            // and ExamArchive.
            PracticeCard = GenerateTheoryCard(width, height);
        }

        /* Добавить в документ новую страницу с карточкой */
        public void AppendToDocument(FixedDocument doc)
        {
            // The same PracticeCard instance is passed on every call.
            GenerateUtils.new_page(doc, PracticeCard);
        }

        /* Сгенерировать карточку учебного вождения */
        public FrameworkElement GenerateTheoryCard(double width, double height)
        {
            // Column 0 holds row labels and ticket numbers, and columns 1–20 hold up to 20 answer
            // cells; spans of NCOLUMNS - 1 therefore cover columns 0–20.
            int NCOLUMNS = 22, NROWS = 35;


            Grid grid = new Grid
            {
                Width = width,
                Height = height
            };

            /* Строки и колонки */
            while (grid.RowDefinitions.Count <= NROWS - 1)
            {
                // Auto height with a 25-unit minimum keeps empty rows at a fixed height, so the
                // fixed result rows 30–32 sit at a stable position below the table.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 25 });
            }
            while (grid.ColumnDefinitions.Count < NCOLUMNS)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            /* Заголовок */
            string examType = Language.Instance.Get("", "на получение удостоверения тракториста-машиниста");
            // The two leading line breaks push the title text down inside row 0.
            TextBlock title_text = GenerateUtils.GetTextBlock("\n\n" + Language.Instance.Get("", "КВАЛИФИКАЦИОННЫЙ ЭКЗАМЕН") + "\n" + examType);
            title_text.FontSize = 14;
            title_text.FontWeight = FontWeights.Bold;
            title_text.Margin = new Thickness(0, 0, 0, 10);
            // Limits the title width so the long exam-type text wraps.
            title_text.MaxWidth = 490;
            grid.Children.Add(title_text);
            // No row is set, so the title stays in row 0.
            Grid.SetColumnSpan(title_text, NCOLUMNS - 1);

            /* Данные кандидата */
            DockPanel temp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Фамилия:"), ExamArchive.LastName);
            ((TextBlock)GenerateUtils.FindChildByName(temp, "content")).HorizontalAlignment = HorizontalAlignment.Left;
            ((TextBlock)GenerateUtils.FindChildByName(temp, "content")).TextAlignment = TextAlignment.Left;
            // The "content" child of the returned panel is left-aligned above, so the surname
            // starts at the left edge.
            grid.Children.Add(temp);
            Grid.SetColumn(temp, 0);
            Grid.SetRow(temp, 1);
            Grid.SetColumnSpan(temp, NCOLUMNS - 1);

            temp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Имя:"), ExamArchive.FirstName);
            ((TextBlock)GenerateUtils.FindChildByName(temp, "content")).HorizontalAlignment = HorizontalAlignment.Left;
            ((TextBlock)GenerateUtils.FindChildByName(temp, "content")).TextAlignment = TextAlignment.Left;
            grid.Children.Add(temp);
            Grid.SetColumn(temp, 0);
            Grid.SetRow(temp, 2);
            Grid.SetColumnSpan(temp, NCOLUMNS - 1);

            temp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Отчество:"), ExamArchive.MiddleName);
            ((TextBlock)GenerateUtils.FindChildByName(temp, "content")).HorizontalAlignment = HorizontalAlignment.Left;
            ((TextBlock)GenerateUtils.FindChildByName(temp, "content")).TextAlignment = TextAlignment.Left;
            grid.Children.Add(temp);
            Grid.SetColumn(temp, 0);
            Grid.SetRow(temp, 3);
            Grid.SetColumnSpan(temp, NCOLUMNS - 1);

            // Unlike the other labels, this one is not passed through Language and ends with a
            // line break.
            TextBlock temp_text = GenerateUtils.GetTextBlock("Категория: «" + CategoryName + "»\n");
            temp_text.TextAlignment = TextAlignment.Left;
            temp_text.Margin = new Thickness(5, 2, 5, 2);
            grid.Children.Add(temp_text);
            Grid.SetColumn(temp_text, 0);
            Grid.SetRow(temp_text, 4);
            Grid.SetColumnSpan(temp_text, NCOLUMNS - 1);

            /* Протокол */
            GenerateTheoryTable(grid, 5, out var result);
            // Example: traffic rules passed, machine safety failed and no theory entry gives "СДАЛ
            // / НЕ СДАЛ".
            temp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Итоговая оценка СДАЛ / НЕ СДАЛ:"), result);
            ((TextBlock)GenerateUtils.FindChildByName(temp, "content")).HorizontalAlignment = HorizontalAlignment.Left;
            ((TextBlock)GenerateUtils.FindChildByName(temp, "content")).TextAlignment = TextAlignment.Left;
            grid.Children.Add(temp);
            Grid.SetColumn(temp, 0);
            Grid.SetRow(temp, 30);
            Grid.SetColumnSpan(temp, NCOLUMNS - 1);

            // An empty content value leaves a blank space for a handwritten signature.
            temp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Подпись экзаменатора:"), "");
            grid.Children.Add(temp);
            Grid.SetColumn(temp, 0);
            Grid.SetRow(temp, 31);
            Grid.SetColumnSpan(temp, NCOLUMNS - 1);

            temp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Подпись кандидата:"), "");
            grid.Children.Add(temp);
            Grid.SetColumn(temp, 0);
            Grid.SetRow(temp, 32);
            Grid.SetColumnSpan(temp, NCOLUMNS - 1);


            return grid;
        }

        /* Сгенерировать таблицу протокола */
        private void GenerateTheoryTable(Grid grid, int startGridRow, out string result)
        {
            // Stays empty if none of the three test types is found for the student.
            result = "";


            /* Запись 1 строки */
            Border temp_border = GenerateUtils.GetNewBorder("№");
            grid.Children.Add(temp_border);
            Grid.SetColumn(temp_border, 0);
            Grid.SetRow(temp_border, startGridRow);

            temp_border = GenerateUtils.GetNewBorder("Вопроса");
            grid.Children.Add(temp_border);
            Grid.SetColumn(temp_border, 1);
            Grid.SetRow(temp_border, startGridRow);
            Grid.SetColumnSpan(temp_border, 20);


            temp_border = GenerateUtils.GetNewBorder("Билета");
            grid.Children.Add(temp_border);
            Grid.SetColumn(temp_border, 0);
            Grid.SetRow(temp_border, startGridRow + 1);

            /* Запись 2 строки */
            for (int number = 1; number < 21; ++number)
            {
                temp_border = GenerateUtils.GetNewBorder($"{number}");
                grid.Children.Add(temp_border);
                Grid.SetColumn(temp_border, number);
                Grid.SetRow(temp_border, startGridRow + 1);

            }



            /* Данные и ошибки экзаменуемого */
            var exams = ExamArchive.Exam.ArchiveEntries.Where(ea => ea.Student == ExamArchive.Student);
            // Entries are matched by exact test type name, and only the first match per name is
            // used.
            var DocRulesExam = exams.FirstOrDefault(ea => ea.TestType.Name == "Правила дорожного движения"); // Экзамен по ПДД
            var SelfMovingMashineSafetyExam = exams.FirstOrDefault(ea => ea.TestType.Name == "Безопасная эксплуатация самоходных машин"); // Экзамен по безопасной эксплуатации самоходных машин
            var TheoryExam = exams.FirstOrDefault(ea => ea.TestType.Name == "Эксплуатация машин и оборудования для квалификации тракториста-машиниста"); // Экзамен по устройству машин


            // Skips the two header rows.
            startGridRow += 2;

            /***********************************************************************
             Если этого экзамена не было, то не рисуем его таблицу *******************
             ***********************************************************************/
            if (DocRulesExam != null || SelfMovingMashineSafetyExam != null)
            {
                
                int answersCount = DocRulesExam != null ? GetAnswerList(DocRulesExam).Count() : 0;
                GenerateTableRowsOfExam(grid, startGridRow, DocRulesExam, "Правила дорожного движения", answersCount, 20);
                if (DocRulesExam != null)
                {
                    result += DocRulesExam.ExamResult ? "СДАЛ" : "НЕ СДАЛ";
                }

                /***********************************************************************
                 Таблица типа экзамена ***************************************************
                 ***********************************************************************/
                answersCount = SelfMovingMashineSafetyExam != null ? GetAnswerList(SelfMovingMashineSafetyExam).Count() : 0;
                GenerateTableRowsOfExam(grid, startGridRow + 2, SelfMovingMashineSafetyExam, "Безопасная эксплуатация самоходных машин", answersCount, 20);
                if (SelfMovingMashineSafetyExam != null)
                {
                    // A separator is added only when an earlier result already exists, so a single
                    // result has no leading " / ".
                    result += (result.Any() ? " / " : "") + (SelfMovingMashineSafetyExam.ExamResult ? "СДАЛ" : "НЕ СДАЛ");
                }

                
                // Advances past both two-row blocks. If neither test exists, the theory block
                // starts directly at row 7.
                startGridRow += 4;
            }

            if (TheoryExam != null)
            {
                int theoryAnswersCount = GetAnswerList(TheoryExam).Count();
                GenerateTableRowsOfExam(grid, startGridRow, TheoryExam, "Эксплуатация машин и оборудования для квалификации тракториста-машиниста", theoryAnswersCount, 20);
                // The theory block is drawn only when its entry exists; unlike the first pair, it
                // has no empty placeholder.
                result += (result.Any() ? " / " : "") + (TheoryExam.ExamResult ? "СДАЛ" : "НЕ СДАЛ");
            }
        }

        /// <summary>
        /// Draws a title row (name in columns 0–15, date cell in 16–20), then a data row with the
        /// ticket cell in column 0, answers in columns 1 to answerColumnsCount, and grey filler up
        /// to totalAnswerColumnsCount. The exam argument may be null.
        /// </summary>
        private void GenerateTableRowsOfExam(Grid grid, int startGridRow, ExamArchiveEntry exam, string examTitle, 
            int answerColumnsCount, int totalAnswerColumnsCount)
        {
            /* Название экзамена */
            Border temp_border = GenerateUtils.GetNewBorder(examTitle);
            ((TextBlock)temp_border.Child).FontWeight = FontWeights.Bold;
            grid.Children.Add(temp_border);
            Grid.SetColumn(temp_border, 0);
            Grid.SetRow(temp_border, startGridRow);
            Grid.SetColumnSpan(temp_border, 16);

            /* Дата */
            temp_border = GenerateUtils.GetNewBorder("");
            grid.Children.Add(temp_border);
            Grid.SetColumn(temp_border, 16);
            Grid.SetRow(temp_border, startGridRow);
            Grid.SetColumnSpan(temp_border, 5);

            DockPanel dockPanel;
                string examDt = "";
                if (exam != null)
                {
                    // The date comes from the parent exam, formatted as a short date in the
                    // current culture.
                    examDt = exam.Exam.Dt.ToShortDateString();
                }
                dockPanel = GenerateUtils.GetPanelTitle_Content("Дата:", examDt);
                // Replaces the empty text child of the date border with a "Дата:" title-and-value
                // panel.
                temp_border.Child = dockPanel;


            /* Данные и ошибки экзаменуемого */
            int chosenQuestionCount = answerColumnsCount + 1;
            for (int number = 0; number < chosenQuestionCount; ++number)
            {
                string questionNo = "";
                // Cell texts are written only when the name of the first ticket category linked to
                // the test type equals CategoryName. Otherwise every cell in the row stays blank.
                if (exam != null &&
                    exam.TestType.TestTypesToTicketCategoriesLinks.Select(t => t.TicketCategory).First().Name == CategoryName)
                {
                    if (number > 0)
                    {
                        // Column n shows answer n − 1 in OriginalNum order. An empty AnswerNumber
                        // is shown as "-", and any other value goes through GenerateUtils.Inc.
                        var questionList = GetAnswerList(exam).ToArray();
                        questionNo = string.IsNullOrEmpty(questionList[number - 1].AnswerNumber) ? "-" : GenerateUtils.Inc(questionList[number - 1].AnswerNumber);
                    }
                    else
                    {
                        // Remove(1, 7) keeps the first character of the ticket name and drops the
                        // next seven. A name shorter than eight characters throws
                        // ArgumentOutOfRangeException.
                        questionNo = exam.Exam.ExamStudents.First(es => es.StudentId == exam.StudentId && 
                            es.Question.Ticket.TestType == exam.TestType).Question.Ticket.Name.Remove(1, 7);
                    }
                        
                }

                temp_border = GenerateUtils.GetNewBorder(questionNo);
                
                grid.Children.Add(temp_border);
                Grid.SetColumn(temp_border, number);
                Grid.SetRow(temp_border, startGridRow + 1);
            }


            /* Заливка ячеек */
            for (int number = chosenQuestionCount; number < totalAnswerColumnsCount + 1; ++number)
            {
                temp_border = GenerateUtils.GetNewBorder("");
                // Grey marks answer positions that this test did not use.
                temp_border.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gainsboro);
                grid.Children.Add(temp_border);
                Grid.SetColumn(temp_border, number);
                Grid.SetRow(temp_border, startGridRow + 1);

            }
        }

        /// <summary>
        /// Получить список вопросов и ответов на них
        /// </summary>
        /// <param name="exam">Экзамен</param>
        /// <returns>Список вопросов и ответов</returns>
        private IEnumerable<ExamStudent> GetAnswerList(ExamArchiveEntry exam)
        {
            // Uses the same student and test-type filter as the ticket-number lookup, so the count
            // and the cell contents match. The query is deferred and runs again on each
            // enumeration.
            return exam.Exam.ExamStudents.Where(es => es.StudentId == exam.StudentId && 
                es.Question.Ticket.TestType == exam.TestType).OrderBy(o => o.Question.OriginalNum);
        }
    }
}
