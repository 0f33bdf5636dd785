/*
 * Builds a printable WPF exam sheet for one archived theory-exam entry. The sheet holds personal
 * details, the inspector, the vehicle category, a 20-question answer table, an optional table for
 * the additional block, and signature lines. The constructor builds everything at once through
 * GenerateExamCard, which calls the two table builders and the signature builder and places their
 * results in fixed rows of one grid. The data comes from the ExamArchiveEntry and its
 * Exam.ExamStudents records, filtered by the entry's StudentId, plus correct answers fetched
 * through Database. GetBottomSignaturePanel is public and static, so it can be used without an
 * instance.
 */
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Grid = System.Windows.Controls.Grid;
using TextBlock = System.Windows.Controls.TextBlock;
using Orientation = System.Windows.Controls.Orientation;
using Border = System.Windows.Controls.Border;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using TextAlignment = System.Windows.TextAlignment;
using System.Globalization;
using Dorleria.NetExam.Common;
using Dorleria.Toolkit.Extensions;

namespace Dorleria.NetExam.Templates
{
    /// <summary>
    /// Holds one prebuilt card, and each call to GetFrameworkElement returns that same element; a
    /// WPF element can have only one parent, so it cannot be placed in two containers at once.
    /// </summary>
    class ExamCardOld : IFrameworkElementGenerator
    {
        /// <summary>
        /// Assigned once in the constructor and never rebuilt.
        /// </summary>
        FrameworkElement exam_card;

        /// <summary>
        /// All building happens here, so a data problem, such as a category key missing from
        /// Database.StudentCategories, throws from the constructor rather than later; width and
        /// height fix only the outer grid size.
        /// </summary>
        public ExamCardOld(ExamArchiveEntry examArchive, double width, double height)
        {
            exam_card = GenerateExamCard(examArchive, width, height);
        }

        public FrameworkElement GetFrameworkElement()
        {
            return exam_card;
        }

        FrameworkElement GenerateExamCard(ExamArchiveEntry examArchive, double width, double height)
        {
            // The row loop stops when Count reaches 11, giving rows 0 through 10, all Auto-sized,
            // so a row with no children takes no height; the two star columns hold the paired
            // fields side by side.
            Grid grid = new Grid() { Width = width, Height = height };
            //строки
            while (grid.RowDefinitions.Count <= 10)
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            //колонки
            while (grid.ColumnDefinitions.Count < 2)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            //заголовок
            TextBlock _d;
            // The title starts with two blank lines and spans both columns of row 0.
            _d = GenerateUtils.GetTextBlock($"\n\n{Language.Instance.Get("PrintForm.ReportTitleFirst", "Экзаменационный лист")}" +
                $"\n{Language.Instance.Get("PrintForm.ReportTitleSecond", "проведения теоретического экзамена")}");
            _d.FontSize = 14;
            _d.FontWeight = FontWeights.Bold;
            _d.Margin = new Thickness(0, 0, 0, 10);

            grid.Children.Add(_d);
            Grid.SetColumnSpan(_d, 2);

            // Each field below is a title/content panel placed at column 0 or 1 in rows 1 to 5;
            // the third argument is empty for every field except the inspector, which uses it for
            // its hint text.
            DockPanel dp;

            //фамилия
            dp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportLastName", "Фамилия"), examArchive.LastName, "");
            grid.Children.Add(dp);
            Grid.SetColumn(dp, 0);
            Grid.SetRow(dp, 1);

            //имя
            dp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportFirstName", "Имя"), examArchive.FirstName, "");
            grid.Children.Add(dp);
            Grid.SetColumn(dp, 1);
            Grid.SetRow(dp, 1);

            //отчество
            dp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportMiddleName", "Отчество"), examArchive.MiddleName, "");
            grid.Children.Add(dp);
            Grid.SetColumn(dp, 0);
            Grid.SetRow(dp, 2);

            //дата рождения
            dp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportBirthday", "Дата рождения"), examArchive.Birthday.ToShortDateString(), "");
            grid.Children.Add(dp);
            Grid.SetColumn(dp, 1);
            Grid.SetRow(dp, 2);

            //дата экзамена
            dp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportDateExamOfThe", "Дата проведения"), examArchive.Exam.Dt.ToShortDateString(), "");
            grid.Children.Add(dp);
            Grid.SetColumn(dp, 0);
            Grid.SetRow(dp, 3);

            //место экзамена
            dp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportPlaceExam", "Место проведения"), "", "");
            // The place field is given empty content, so only its title prints.
            grid.Children.Add(dp);
            Grid.SetColumn(dp, 1);
            Grid.SetRow(dp, 3);

            //экзаменатор
            string inspectorStr = $"{examArchive.JobTitle}, {(!string.IsNullOrEmpty(examArchive.Workplace) ? examArchive.Workplace + "," : "")} {examArchive.JobStatus}, {examArchive.InspectorLastName} {examArchive.InspectorFirstName} {examArchive.InspectorMiddleName}";
            // inspectorStr adds Workplace and its trailing comma only when Workplace is not empty:
            // "Instructor", "Unit 3", "Captain" gives "Instructor, Unit 3, Captain, Last First
            // Middle", and an empty Workplace gives "Instructor,  Captain, ..." with two spaces.
            // The panel spans both columns of row 4.
            dp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.Inspector", "Экзаменатор"), inspectorStr, Language.Instance.Get("PrintForm.InspectorData", "(должность, подразделение, звание, фамилия, имя, отчество)"));
            grid.Children.Add(dp);
            Grid.SetColumn(dp, 0);
            Grid.SetRow(dp, 4);
            Grid.SetColumnSpan(dp, 2);

            //категория ТС
            dp = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportCategoryOrSubcategory", "Категория (подкатегория) ТС"), Database.StudentCategories.First(e => e.Key == examArchive.VehicleCategory).Value, "");
            // First throws InvalidOperationException when no entry in Database.StudentCategories
            // has the entry's VehicleCategory as its key.
            grid.Children.Add(dp);
            Grid.SetColumn(dp, 0);
            Grid.SetRow(dp, 5);

            //основная таблица
            FrameworkElement feTable = GenerateExamCardMainTable(examArchive);
            // The main table spans both columns in row 6, and the empty text block after it acts
            // as a spacer in row 7 through its bottom margin.
            grid.Children.Add(feTable);
            Grid.SetRow(feTable, 6);
            Grid.SetColumnSpan(feTable, 2);

            _d = GenerateUtils.GetTextBlock("");
            _d.Margin = new Thickness(0, 0, 0, 10);
            grid.Children.Add(_d);
            Grid.SetRow(_d, 7);

            //бонус
            if (examArchive.Exam.ExamStudents.Any(q => q.IsBonus && q.StudentId == examArchive.StudentId))
            {
                //бонусная таблица
                feTable = GenerateExamCardAdditionalTable(examArchive);
                // This uses the same filter as GenerateExamCardAdditionalTable (a bonus record for
                // this student). Without one, rows 8 and 9 get no children and, being Auto,
                // collapse to zero height.
                grid.Children.Add(feTable);
                Grid.SetRow(feTable, 8);
                Grid.SetColumnSpan(feTable, 2);

                _d = GenerateUtils.GetTextBlock("");
                _d.Margin = new Thickness(0, 0, 0, 10);
                grid.Children.Add(_d);
                Grid.SetRow(_d, 9);
            }

            //нижние подписи
            Panel pnlBottom = GetBottomSignaturePanel(examArchive, true);

            // Signatures always go in row 10, and the call passes true so the inspector's short
            // name is printed.
            grid.Children.Add(pnlBottom);
            Grid.SetRow(pnlBottom, 10);
            Grid.SetColumnSpan(pnlBottom, 2);

            return grid;
        }

        /// <summary>
        /// Builds the two signature rows: the inspector in row 0 and the candidate in row 1. Each
        /// row has a label spanning columns 0 and 1, a signature line in column 1, and a name line
        /// in column 2. When fillInspectorFio is false, the inspector's name line is left empty.
        /// </summary>
        public static Panel GetBottomSignaturePanel(ExamArchiveEntry examArchive, bool fillInspectorFio)
        {
            //fillInspectorFio - нужен для того, чтобы можно было заполнить FIO экзаменатора даже при пустом поле в БД

            Grid grdBottom = new Grid() { Margin = new Thickness(0, 10, 0, 0) };

            // The loop creates four rows with MinHeight 55 and three equal columns; rows 2 and 3
            // get no children, but their minimum height still reserves 110 units of blank space
            // below the signatures.
            while (grdBottom.RowDefinitions.Count <= 3)
                grdBottom.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto, MinHeight = 55});

            while (grdBottom.ColumnDefinitions.Count < 3)
                grdBottom.ColumnDefinitions.Add(new ColumnDefinition());

            //получение фамилии и инициалов
            string sddn = examArchive.StudentDisplayShortName;

            //экзаменатор
            TextBlock _d = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.Inspector", "Экзаменатор"));
            _d.FontSize = 14;
            _d.VerticalAlignment = VerticalAlignment.Top;
            _d.HorizontalAlignment = HorizontalAlignment.Left;
            grdBottom.Children.Add(_d);
            Grid.SetColumnSpan(_d, 2);

            StackPanel spWithLine;
            // The signature line is placed in column 1 of row 0, the same row and column the
            // inspector label extends into.
            spWithLine = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.InspectorSignature", "(подпись экзаменатора)"), "");
            grdBottom.Children.Add(spWithLine);
            Grid.SetColumn(spWithLine, 1);
            string inspectorFio = "";
            // The inspector's name is built as last name plus initials. "Petrov", "Anna",
            // "Borisovna" gives "Petrov A.B.", and an empty middle name gives "Petrov A." because
            // its initial and dot are dropped.
            if (fillInspectorFio)
                inspectorFio = $"{examArchive.InspectorLastName} {examArchive.InspectorFirstName.SubstringSafe(0,1)}.{(!string.IsNullOrEmpty(examArchive.InspectorMiddleName) ? examArchive.InspectorMiddleName.Substring(0, 1) + "." : "")}";
            spWithLine = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportFioStudent", "(Ф.И.О.)"), inspectorFio);

            spWithLine.Margin = new Thickness(10, 0, 0, 0);
            grdBottom.Children.Add(spWithLine);
            Grid.SetColumn(spWithLine, 2);

            //экзаменуемый
            _d = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportRusultIsFamiliar", "С результатом экзамена ознакомлен"));
            _d.FontSize = 14;
            _d.VerticalAlignment = VerticalAlignment.Top;
            _d.HorizontalAlignment = HorizontalAlignment.Left;

            grdBottom.Children.Add(_d);
            Grid.SetColumnSpan(_d, 2);
            Grid.SetRow(_d, 1);

            spWithLine = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportSignLower", "(подпись кандидата в водители)"), "");
            grdBottom.Children.Add(spWithLine);
            Grid.SetColumn(spWithLine, 1);
            Grid.SetRow(spWithLine, 1);


            // The candidate's name comes from StudentDisplayShortName and sits in column 2 of row
            // 1, offset by the same 10-unit left margin as the inspector's name.
            spWithLine = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportFioStudent", "(Ф.И.О.)"), sddn);
            spWithLine.Margin = new Thickness(10, 0, 0, 0);
            grdBottom.Children.Add(spWithLine);
            Grid.SetColumn(spWithLine, 2);
            Grid.SetRow(spWithLine, 1);

            return grdBottom;
        }

        /// <summary>
        /// Lays out the main 20-question block as a 6×21 grid. Row 0 is the header, row 1 the
        /// question numbers, row 2 the given answers, row 3 the correct answers for wrong ones, row
        /// 4 the solving time and row 5 the result; column 0 holds the labels and columns 1 to 20
        /// the questions.
        /// </summary>
        FrameworkElement GenerateExamCardMainTable(ExamArchiveEntry examArchive)
        {
            //bonus
            List<Guid?> bonusTicketsNumbers = examArchive.Exam.ExamStudents.Where(q => q.IsBonus && q.StudentId == examArchive.StudentId).Select(q => q.Question.TicketId).Distinct().ToList();

            // bonusTicketsNumbers is used only through its Count, to pick the result text in row
            // 5.
            Grid grid = new Grid();

            int countMaxRowInHalf = 20;

            while (grid.RowDefinitions.Count < 6)
                grid.RowDefinitions.Add(new RowDefinition() { MinHeight = 25 });

            // The loop stops at 21 columns: one label column plus countMaxRowInHalf question
            // columns, each with MinWidth 5.
            while (grid.ColumnDefinitions.Count < countMaxRowInHalf + 1)
                grid.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 5 });

            Border _d;
            Border bdr;

            int index = 1;
            // The outer loop walks rows 1 to 3 and the inner loop columns 1 to 20.
            for (int i = 1; i <= 3; i++)
            {
                for (index = 1; index <= countMaxRowInHalf; index++)
                {
                    bdr = null;

                    if (i == 1)
                        bdr = GenerateUtils.GetNewBorder(index.ToString(System.Globalization.CultureInfo.InvariantCulture));

                    if (i == 2)
                    {
                        // OriginalNum is matched as index - 1, so column 1 shows OriginalNum 0 and
                        // column 20 shows OriginalNum 19. First throws if any of these 20 has no
                        // non-bonus record for this student.
                        var e = examArchive.Exam.ExamStudents.First(s => !s.IsBonus && s.Question.OriginalNum == index - 1 && s.StudentId == examArchive.StudentId);

                        // An empty AnswerNumber prints "-"; otherwise GenerateUtils.Inc formats
                        // the stored answer.
                        bdr = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(e.AnswerNumber) ? "-" : GenerateUtils.Inc(e.AnswerNumber));

                        Border bb;
                        // The correct answers are listed only for a wrong answer, as one-based
                        // ordinals joined by commas: ordinals 0 and 2 give "1,3". That cell goes
                        // in row i + 1, which is row 3.
                        if (e.IsCorrect)
                            bb = GenerateUtils.GetNewBorder("");

                        else
                            bb = GenerateUtils.GetNewBorder(string.Join(",", Database.GetCorrectAnswerToQuestion(e.QuestionId).Select(a => (a.OrdinalNumber + 1).ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray()));

                        grid.Children.Add(bb);
                        Grid.SetRow(bb, i + 1);
                        Grid.SetColumn(bb, index);
                    }

                    // Rows 1 and 2 always have a border by now. On the i == 3 pass every cell gets
                    // an empty border in the same cell that already holds the mark from the i == 2
                    // pass.
                    if (bdr == null)
                        bdr = GenerateUtils.GetNewBorder("");

                    grid.Children.Add(bdr);
                    Grid.SetRow(bdr, i);
                    Grid.SetColumn(bdr, index);
                }
                index = 1;
            }

            // The header spans all 21 columns of row 0.
            _d = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportMainBlockQuestions", "Основной блок вопросов"));
            ((TextBlock)_d.Child).FontSize = 12;
            grid.Children.Add(_d);
            Grid.SetColumn(_d, 0);
            Grid.SetColumnSpan(_d, countMaxRowInHalf + 1);

            _d = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberQuestion", "Номер вопроса"));
            ((TextBlock)_d.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)_d.Child).FontSize = 12;
            ((TextBlock)_d.Child).HorizontalAlignment = HorizontalAlignment.Left;

            grid.Children.Add(_d);
            Grid.SetRow(_d, 1);

            _d = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номер ответа"));
            ((TextBlock)_d.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)_d.Child).FontSize = 12;
            ((TextBlock)_d.Child).HorizontalAlignment = HorizontalAlignment.Left;

            grid.Children.Add(_d);
            Grid.SetRow(_d, 2);

            _d = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            ((TextBlock)_d.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)_d.Child).FontSize = 12;
            ((TextBlock)_d.Child).HorizontalAlignment = HorizontalAlignment.Left;

            grid.Children.Add(_d);
            Grid.SetRow(_d, 3);

            _d = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportTimeExam", "Время решения"));
            ((TextBlock)_d.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)_d.Child).FontSize = 12;
            ((TextBlock)_d.Child).HorizontalAlignment = HorizontalAlignment.Left;

            grid.Children.Add(_d);
            Grid.SetRow(_d, 4);

            //время, затраченное на теорию
            {
                // The "hh" format uses the TimeSpan's hours component, so whole days are not
                // shown: 1 day 2 hours prints "02:00:00". The time spans all 20 question columns.
                string age = examArchive.ElapsedTime.ToString(@"hh\:mm\:ss");
                _d = GenerateUtils.GetNewBorder(age);

                grid.Children.Add(_d);
                Grid.SetRow(_d, 4);
                Grid.SetColumn(_d, 1);
                Grid.SetColumnSpan(_d, countMaxRowInHalf);

                _d = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportDoneOrUndoneOrAdditionalBlock", "Результат  (сдал /не сдал/ дополнительный блок)"));
                ((TextBlock)_d.Child).Margin = new Thickness(5, 5, 5, 5);
                ((TextBlock)_d.Child).FontSize = 12;
                ((TextBlock)_d.Child).HorizontalAlignment = HorizontalAlignment.Left;

                grid.Children.Add(_d);
                Grid.SetRow(_d, 5);

                // Pass or fail comes from ExamIsCorrect for the whole exam and the student.
                string str = examArchive.Exam.ExamIsCorrect(examArchive.Student) ? Language.Instance.Get("PrintForm.ReportDone", "сдал") : Language.Instance.Get("PrintForm.ReportUnDone", "не сдал");
                // Any bonus ticket for this student replaces pass or fail with the
                // additional-block text.
                if (bonusTicketsNumbers.Count > 0)
                    str = Language.Instance.Get("PrintForm.ReportAdditionalBlock", "дополнительный блок");

                _d = GenerateUtils.GetNewBorder(str);
                grid.Children.Add(_d);
                Grid.SetRow(_d, 5);
                Grid.SetColumn(_d, 1);
                Grid.SetColumnSpan(_d, countMaxRowInHalf);
                // The label column is fixed at 160, and the question columns share the remaining
                // width.
                grid.ColumnDefinitions[0].Width = new GridLength(160);

                // Only this table gets an outer 0.5 black border; the additional table is returned
                // bare.
                return new Border() { Child = grid, BorderThickness = new Thickness(0.5), BorderBrush = Brushes.Black };
            }
        }

        /// <summary>
        /// Lays out the additional block as a 6×11 grid with the same row roles as the main table.
        /// It has up to two bonus tickets of five questions each: ticket 1 in columns 1 to 5 and
        /// ticket 2 in columns 6 to 10. When ticket 1 has no answers, ticket 2 is moved into
        /// columns 1 to 5.
        /// </summary>
        FrameworkElement GenerateExamCardAdditionalTable(ExamArchiveEntry examArchive)
        {
            Grid grid = new Grid();

            //get save index
            Guid block1TicketId = Guid.Empty;
            Guid block2TicketId = Guid.Empty;
            // The distinct ticket ids follow their first occurrence in ExamStudents. The first
            // becomes block 1 and the second block 2.
            List<Guid?> ticketsNumbers = examArchive.Exam.ExamStudents
                .Where(q => q.IsBonus && q.StudentId == examArchive.StudentId).Select(q => q.Question.TicketId).Distinct().ToList();

            // With exactly one non-null ticket only block 1 is set. With zero tickets or more than
            // two, both ids stay at their initial value, and a null id leaves its block at that
            // value too.
            if (ticketsNumbers.Count == 2)
            {
                if (ticketsNumbers[0].HasValue)
                    block1TicketId = ticketsNumbers[0].Value;
                if (ticketsNumbers[1].HasValue)
                    block2TicketId = ticketsNumbers[1].Value;
            }
            else if (ticketsNumbers.Count == 1 && ticketsNumbers[0].HasValue)
            {
                block1TicketId = ticketsNumbers[0].Value;
            }

            while (grid.RowDefinitions.Count < 6)
                grid.RowDefinitions.Add(new RowDefinition() { MinHeight = 25 });

            // Eleven columns: one label column and ten answer columns of MinWidth 29.1.
            while (grid.ColumnDefinitions.Count < 11)
                grid.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 29.1 });


            // Answers are sorted by OriginalNum, so each block's columns follow question order.
            var answersBlock1 = examArchive.Exam.ExamStudents
                .Where(s => s.IsBonus && s.Question.TicketId == block1TicketId && s.StudentId == examArchive.StudentId)
                .OrderBy(o => o.Question.OriginalNum).ToArray();

            var answersBlock2 = examArchive.Exam.ExamStudents
                .Where(s => s.IsBonus && s.Question.TicketId == block2TicketId && s.StudentId == examArchive.StudentId)
                .OrderBy(o => o.Question.OriginalNum).ToArray();

            Border _d;
            Border bdr;

            int index = 1;
            // flag records that block 1 has no first answer; once set, the left and right halves
            // of rows 2 and 3 trade places.
            bool flag = false;

            for (int i = 1; i <= 3; i ++)
            {
                for (index = 1; index <= 10; index++)
                {
                    bdr = null;

                    if (i == 1)
                        bdr = GenerateUtils.GetNewBorder(index.ToString(System.Globalization.CultureInfo.InvariantCulture));

                    else if (i == 2)
                    {
                        if (index < 6)
                        {
                            ExamStudent ss = null;
                            // A block with fewer than five answers leaves its trailing columns
                            // with empty borders.
                            if (answersBlock1.Length >= index)
                                ss = answersBlock1[index - 1];

                            if (ss == null)
                            {
                                bdr = GenerateUtils.GetNewBorder("");

                                Border bb = GenerateUtils.GetNewBorder("");
                                grid.Children.Add(bb);
                                Grid.SetRow(bb, i + 1);
                                Grid.SetColumn(bb, index);

                                // Index 1 is the first column visited in row 2, so flag is set
                                // before any later cell of that row is placed, and it stays set
                                // through row 3.
                                if (index == 1)
                                    flag = true;
                            }
                            else
                            {
                                bdr = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(ss.AnswerNumber) ? "-" : GenerateUtils.Inc(ss.AnswerNumber));

                                Border bb;
                                if (!ss.IsCorrect)
                                    bb = GenerateUtils.GetNewBorder(string.Join(",", Database.GetCorrectAnswerToQuestion(ss.QuestionId).Select(a => (a.OrdinalNumber + 1).ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray()));
                                else
                                    bb = GenerateUtils.GetNewBorder("");

                                grid.Children.Add(bb);
                                Grid.SetRow(bb, i + 1);
                                Grid.SetColumn(bb, flag ? index - 5 : index);
                            }
                        }
                        else if (index > 5)
                        {
                            ExamStudent ss = null;
                            // (index - 1) % 5 maps columns 6 to 10 onto positions 0 to 4 of block
                            // 2.
                            if (answersBlock2.Any())
                                ss = answersBlock2[(index - 1) % 5];

                            if (ss == null)
                            {
                                bdr = GenerateUtils.GetNewBorder("");

                                Border bb = GenerateUtils.GetNewBorder("");
                                grid.Children.Add(bb);
                                Grid.SetRow(bb, i + 1);
                                Grid.SetColumn(bb, index);
                            }
                            else
                            {
                                bdr = GenerateUtils.GetNewBorder(string.IsNullOrEmpty(ss.AnswerNumber) ? "-" : GenerateUtils.Inc(ss.AnswerNumber));

                                Border bb;
                                if (!ss.IsCorrect)
                                    bb = GenerateUtils.GetNewBorder(string.Join(",", Database.GetCorrectAnswerToQuestion(ss.QuestionId).Select(a => (a.OrdinalNumber + 1).ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray()));
                                else
                                    bb = GenerateUtils.GetNewBorder("");

                                grid.Children.Add(bb);
                                Grid.SetRow(bb, i + 1);
                                // With flag set, block 2's correct-answer cells move from columns
                                // 6 to 10 to columns 1 to 5.
                                Grid.SetColumn(bb, flag ? index - 5 : index);
                            }
                        }
                        else
                        {
                            bdr = GenerateUtils.GetNewBorder("");
                            Border bb = GenerateUtils.GetNewBorder("");
                            grid.Children.Add(bb);
                            Grid.SetRow(bb, i);
                            Grid.SetColumn(bb, index);
                        }

                    }

                    if (bdr == null)
                        bdr = GenerateUtils.GetNewBorder("");

                    grid.Children.Add(bdr);
                    Grid.SetRow(bdr, i);

                    // With flag set, columns 6 to 10 go to 1 to 5 and columns 1 to 5 go to 6 to
                    // 10. So when block 1 is empty, block 2's answers print under question numbers
                    // 1 to 5. Row 1 was placed before flag could be set, so its numbers stay in
                    // place.
                    if (flag)
                    {
                        if (index > 5)
                            Grid.SetColumn(bdr, index - 5);

                        else
                            Grid.SetColumn(bdr, index + 5);
                    }

                    else
                        Grid.SetColumn(bdr, index);
                }
            }

            // The header spans all 11 columns of row 0.
            _d = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportAdditionalBlockQuestions", "Дополнительный блок вопросов"));
            ((TextBlock)_d.Child).FontSize = 12;
            grid.Children.Add(_d);
            Grid.SetColumn(_d, 0);
            Grid.SetColumnSpan(_d, 11);

            _d = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberQuestion", "Номер вопроса"));
            ((TextBlock)_d.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)_d.Child).FontSize = 12;
            ((TextBlock)_d.Child).HorizontalAlignment = HorizontalAlignment.Left;

            grid.Children.Add(_d);
            Grid.SetRow(_d, 1);

            _d = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportNumberAnswer", "Номер ответа"));
            ((TextBlock)_d.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)_d.Child).FontSize = 12;
            ((TextBlock)_d.Child).HorizontalAlignment = HorizontalAlignment.Left;

            grid.Children.Add(_d);
            Grid.SetRow(_d, 2);

            _d = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            ((TextBlock)_d.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)_d.Child).FontSize = 12;
            ((TextBlock)_d.Child).HorizontalAlignment = HorizontalAlignment.Left;

            grid.Children.Add(_d);
            Grid.SetRow(_d, 3);

            _d = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportTimeExam", "Время решения"));
            ((TextBlock)_d.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)_d.Child).FontSize = 12;
            ((TextBlock)_d.Child).HorizontalAlignment = HorizontalAlignment.Left;

            grid.Children.Add(_d);
            Grid.SetRow(_d, 4);

            {
                // The bonus time is shown only when it has a value above zero seconds, and is
                // otherwise blank; "hh" drops whole days as in the main table.
                string age = (examArchive.ElapsedBonusTime.HasValue && examArchive.ElapsedBonusTime.Value.TotalSeconds > 0) ? examArchive.ElapsedBonusTime.Value.ToString(@"hh\:mm\:ss") : "";
                _d = GenerateUtils.GetNewBorder(age);

                grid.Children.Add(_d);
                Grid.SetRow(_d, 4);
                Grid.SetColumn(_d, 1);
                Grid.SetColumnSpan(_d, 10);

                _d = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportResultDoneOrUndone", "Результат  (сдал /не сдал)"));
                ((TextBlock)_d.Child).Margin = new Thickness(5, 5, 5, 5);
                ((TextBlock)_d.Child).FontSize = 12;
                ((TextBlock)_d.Child).HorizontalAlignment = HorizontalAlignment.Left;

                grid.Children.Add(_d);
                Grid.SetRow(_d, 5);

                // This uses the same ExamIsCorrect result as the main table, not a separate bonus
                // verdict.
                string str = examArchive.Exam.ExamIsCorrect(examArchive.Student) ? Language.Instance.Get("PrintForm.ReportDone", "сдал") : Language.Instance.Get("PrintForm.ReportUnDone", "не сдал");

                // With no bonus tickets the result cell is left blank.
                if (!ticketsNumbers.Any())
                    str = "";

                _d = GenerateUtils.GetNewBorder(str);

                grid.Children.Add(_d);
                Grid.SetRow(_d, 5);
                Grid.SetColumn(_d, 1);
                Grid.SetColumnSpan(_d, 10);

                // As in the main table, the label column is fixed at 160.
                grid.ColumnDefinitions[0].Width = new GridLength(160);

                return grid;
            }
        }
    }
}
