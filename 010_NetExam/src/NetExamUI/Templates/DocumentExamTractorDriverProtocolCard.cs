/*
 * Builds the tractor-driver version of the exam protocol card. The constructor keeps only archive
 * entries whose test type name equals the tractor-driver exam title, then passes them to the base
 * card. GetTableTitle lays out a multi-level header grid with fixed column widths. GetStudentRow
 * makes one row per student grouping and copies its column widths from that header, so each cell
 * lines up under its title. Student details come from the group's first entry, and only the theory
 * result columns are filled, while the practice columns stay empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Dorleria.NetExam.Templates
{
    internal class DocumentExamTractorDriverProtocolCard : DocumentExamProtocolCard
    {
        /// <summary>
        /// Matching is exact string equality on TestType.Name, so an entry whose name differs in
        /// any character, including spacing, is dropped before the base sees it; an empty input
        /// yields an empty list.
        /// </summary>
        public DocumentExamTractorDriverProtocolCard(ICollection<DB.Entities.ExamArchiveEntry> examsArchives, DB.Entities.Exam currentExam) : base(examsArchives.Where(ea => ea.TestType.Name == "Эксплуатация машин и оборудования для квалификации тракториста-машиниста").ToList(), currentExam) { }

        protected override FrameworkElement GetTableTitle()
        {  
            Grid retval = new Grid();
            // Ten columns and five rows are created: rows 0–3 hold the nested header text and row
            // 4 the column numbers, while only columns 0–8 receive content.
            while (retval.ColumnDefinitions.Count < 10)
                retval.ColumnDefinitions.Add(new ColumnDefinition());
            while (retval.RowDefinitions.Count < 5)
                retval.RowDefinitions.Add(new RowDefinition() { MinHeight = 20 });
            // Row 2 holds the long theory exam title, so it gets a fixed height of 30 instead of
            // the 20 minimum used by the other rows.
            retval.RowDefinitions[2].Height = new GridLength(30);

            //первая колонка
            var tb = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("DocumentInitialSkillPracticeCard.SubParamNo", "N п/п"));
            // Columns 0–4 are single-level headings that end up spanning rows 0–3, which leaves
            // row 4 free for their column numbers.
            retval.Children.Add(tb);
            Grid.SetRowSpan(tb, 2);
            Grid.SetRowSpan(tb, 4);

            //вторая колонка
            tb = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("", "Фамилия,имя,отчество экзаменуемого"));
            retval.Children.Add(tb);
            Grid.SetColumn(tb, 1);
            Grid.SetRowSpan(tb, 4);

            //третья колонка
            tb = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("", "Число, месяц,год рождения"));
            retval.Children.Add(tb);
            Grid.SetColumn(tb, 2);
            Grid.SetRowSpan(tb, 4);

            //четвертая колонка
            tb = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("", "Кате-го-рия СМ"));
            retval.Children.Add(tb);
            Grid.SetColumn(tb, 3);
            Grid.SetRowSpan(tb, 4);

            //пятая колонка
            tb = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("", "Образовательное учреждение"));
            retval.Children.Add(tb);
            Grid.SetColumn(tb, 4);
            Grid.SetRowSpan(tb, 4);

            //шестая колонка
            tb = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("", "Результаты экзаменов"));
            retval.Children.Add(tb);
            Grid.SetColumn(tb, 5);
            // The results heading spans columns 5–8 in row 0; beneath it, theory covers columns
            // 5–6 and practice covers 7–8.
            Grid.SetColumnSpan(tb, 4);

            //теория
            tb = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("", "Теоретический"));
            retval.Children.Add(tb);
            Grid.SetColumn(tb, 5);
            Grid.SetColumnSpan(tb, 2);
            Grid.SetRow(tb, 1);
            //практика
            tb = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("", "Практический"));
            retval.Children.Add(tb);
            Grid.SetColumn(tb, 7);
            Grid.SetColumnSpan(tb, 2);
            Grid.SetRow(tb, 1);
            // Practice spans rows 1–2 because it has no exam-name line, unlike theory, whose title
            // occupies row 2.
            Grid.SetRowSpan(tb, 2);

            //теория - название экзамена
            tb = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("", "По эксплуатации машин и оборудования для квалификации тракториста-машиниста "));
            retval.Children.Add(tb);
            Grid.SetColumn(tb, 5);
            Grid.SetColumnSpan(tb, 2);
            Grid.SetRow(tb, 2);
            Grid.SetRowSpan(tb, 1);

            //теория - первично/повторно
            tb = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("", "Первично или повторно"));
            retval.Children.Add(tb);
            Grid.SetColumn(tb, 5);
            // Row 3 splits each two-column group into an attempt cell (first or repeat) and a
            // pass/fail cell: columns 5 and 6 for theory, 7 and 8 for practice.
            Grid.SetRow(tb, 3);

            //теория - сдал/не сдал
            tb = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("", "Сдал, не сдал"));
            retval.Children.Add(tb);
            Grid.SetColumn(tb, 6);
            Grid.SetRow(tb, 3);

            //практика - первично/повторно
            tb = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("", "Первично или повторно"));
            retval.Children.Add(tb);
            Grid.SetColumn(tb, 7);
            Grid.SetRow(tb, 3);

            //практика - сдал/не сдал
            tb = GenerateUtils.GetNewBorder(Common.Language.Instance.Get("", "Сдал, не сдал"));
            retval.Children.Add(tb);
            Grid.SetColumn(tb, 8);
            Grid.SetRow(tb, 3);

            //нумеруем колонки
            for (int i = 1; i <= 9; i++)
            {
                // The loop writes 1 to 9 into columns 0 to 8; for example, i = 6 lands in column
                // 5, the theory attempt column.
                tb = GenerateUtils.GetNewBorder(i.ToString());
                retval.Children.Add(tb);
                Grid.SetColumn(tb, i - 1);
                Grid.SetRow(tb, 4);
            }

            // Fixed widths total 738 units over columns 0–8; column 9 is never assigned, so it
            // keeps the default star width.
            retval.ColumnDefinitions[0].Width = new GridLength(27);
            retval.ColumnDefinitions[1].Width = new GridLength(94);
            retval.ColumnDefinitions[2].Width = new GridLength(72);
            retval.ColumnDefinitions[3].Width = new GridLength(27);
            retval.ColumnDefinitions[4].Width = new GridLength(94);
            retval.ColumnDefinitions[5].Width = new GridLength(159);
            retval.ColumnDefinitions[6].Width = new GridLength(159);
            retval.ColumnDefinitions[7].Width = new GridLength(53);
            retval.ColumnDefinitions[8].Width = new GridLength(53);
            return retval;
        }

        protected override Grid GetStudentRow(int index, IGrouping<DB.Entities.Student, DB.Entities.ExamArchiveEntry> examArchives, Grid titleTable)
        {
            Grid retval = new Grid();
            // Column count and widths are copied from the header grid so each student cell sits
            // under its heading; changing a header width changes every row.
            while (retval.ColumnDefinitions.Count < titleTable.ColumnDefinitions.Count)
                retval.ColumnDefinitions.Add(new ColumnDefinition());

            // The index is printed as given, using invariant culture; whether numbering starts at
            // 0 or 1 depends on the caller.
            Border bd = GenerateUtils.GetNewBorder(index.ToString(CultureInfo.InvariantCulture));
            retval.Children.Add(bd);
            Grid.SetColumn(bd, 0);

            //размечаем колонки
            for (int i = 0; i < titleTable.ColumnDefinitions.Count; i++)
                retval.ColumnDefinitions[i].Width = titleTable.ColumnDefinitions[i].Width;

            //фио
            bd = GenerateUtils.GetNewBorder(examArchives.First().StudentDisplayName);
            ((TextBlock)bd.Child).TextAlignment = TextAlignment.Left;
            ((TextBlock)bd.Child).Margin = new Thickness(5);
            // The student name, like the birthday, category and school below, is read from the
            // group's first entry; a grouping is never empty, so First() does not throw. Left
            // alignment and a 5-unit margin apply only to this cell.
            retval.Children.Add(bd);
            Grid.SetColumn(bd, 1);

            //др
            bd = GenerateUtils.GetNewBorder(examArchives.First().Birthday.ToShortDateString());
            // ToShortDateString follows the current thread culture, so the birthday format can
            // vary, unlike the invariant index.
            retval.Children.Add(bd);
            Grid.SetColumn(bd, 2);

            //категория
            bd = GenerateUtils.GetNewBorder(
                DB.Database.StudentCategories.First(e => e.Key == examArchives.First().VehicleCategory).Value
            );
            // Category text is looked up in StudentCategories by the entry's VehicleCategory key;
            // First throws InvalidOperationException if no key matches.
            retval.Children.Add(bd);
            Grid.SetColumn(bd, 3);

            //образовательное учреждение
            bd = GenerateUtils.GetNewBorder(examArchives.First().SchoolName);
            retval.Children.Add(bd);
            Grid.SetColumn(bd, 4);

            // Only an entry of the tractor-driver test type drives the theory cells; if the group
            // has none, both cells stay empty strings.
            var firstFull = examArchives.FirstOrDefault(ea => ea.TestType.Name == "Эксплуатация машин и оборудования для квалификации тракториста-машиниста");

            string attemptNumberRender = "";
            if (firstFull != null)
            {
                // An AttemptNumber above 1 prints the repeat label, so 2 gives повторно, while 1,
                // 0 or a negative value gives первично.
                attemptNumberRender = firstFull.AttemptNumber > 1 ? Common.Language.Instance.Get("PrintForm.Second" ,"повторно") : Common.Language.Instance.Get("PrintForm.First" ,"первично");
            }

            //теория - первично/повторно
            bd = GenerateUtils.GetNewBorder(attemptNumberRender);
            retval.Children.Add(bd);
            Grid.SetColumn(bd, 5);

            string examResultRender = "";
            if (firstFull != null)
            {
                // ExamResult true prints the passed label and false the not-passed label; both
                // come from the language table with Russian fallbacks.
                examResultRender = firstFull.ExamResult ? Common.Language.Instance.Get("PrintForm.Make" ,"Cдал") : Common.Language.Instance.Get("PrintForm.ReportUnDone", "Не сдал");
            }

            //теория - сдал/не сдал
            bd = GenerateUtils.GetNewBorder(examResultRender);
            retval.Children.Add(bd);
            Grid.SetColumn(bd, 6);

            //практика [1]
            bd = GenerateUtils.GetNewBorder("");
            // Practice columns 7 and 8 get empty bordered cells so the row keeps its grid lines
            // under the practical-exam headings.
            retval.Children.Add(bd);
            Grid.SetColumn(bd, 7);

            //практика [2]
            bd = GenerateUtils.GetNewBorder("");
            retval.Children.Add(bd);
            Grid.SetColumn(bd, 8);

            return retval;
        }
    }
}
