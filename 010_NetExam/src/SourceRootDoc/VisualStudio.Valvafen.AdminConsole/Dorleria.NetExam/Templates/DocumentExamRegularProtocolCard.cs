/*
 * Builds the rows of a WPF protocol table of exam results for the regular exam types. The
 * constructor drops every archive entry of one named test type before handing the list and the
 * current exam to the base card. GetTableTitle returns a 13-column, 5-row header grid.
 * GetStudentRow builds one data row per student and copies that header's column widths, so each
 * row's cells line up under their headings. The theory columns come from three test types, found
 * by exact name, and the practical pair is always left blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Templates
{
    /// <summary>
    /// Header and rows share one fixed column map: 0 number, 1 name, 2 birth date, 3 category, 4
    /// school, 5–10 three theory subjects with two columns each, and 11–12 practical.
    /// </summary>
    class DocumentExamRegularProtocolCard : DocumentExamProtocolCard
    {

        /// <summary>
        /// The filter compares TestType.Name by exact string, so entries of that one test type
        /// never reach the base card.
        /// </summary>
        public DocumentExamRegularProtocolCard(ICollection<ExamArchiveEntry> examsArchives, Exam currentExam) : base(
            examsArchives.Where(ea => ea.TestType.Name != "Эксплуатация машин и оборудования для квалификации тракториста-машиниста").ToList(), currentExam) { }
       /// <summary>
       /// Header rows: 0 holds the top labels, 1 splits results into theory and practical, 2 names
       /// the three theory subjects, 3 holds the attempt and result sub-headings, and 4 numbers the
       /// columns 1–13.
       /// </summary>
       protected override System.Windows.FrameworkElement GetTableTitle()
        {
            Grid tableTitle = new Grid();

            // The two loops size the grid before any Grid.SetColumn or SetRow call, so every index
            // used below, up to column 12 and row 4, exists.
            while (tableTitle.ColumnDefinitions.Count < 13)
                tableTitle.ColumnDefinitions.Add(new ColumnDefinition() { });

            while (tableTitle.RowDefinitions.Count < 5)
                tableTitle.RowDefinitions.Add(new RowDefinition() { MinHeight = 20 });

            // Row 2 holds the subject names, which are longer than the other labels, so it gets a
            // fixed 30 instead of the 20 minimum.
            tableTitle.RowDefinitions[2].Height = new System.Windows.GridLength(30);

            // The number heading is added at column 0 and row 0 by default; the later SetRowSpan
            // call makes it span rows 0–3, down to the numbering row.
            Border border = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.SubParamNo", "N п/п"));

            tableTitle.Children.Add(border);
            Grid.SetRowSpan(border, 2);
            Grid.SetRowSpan(border, 4);

            // The five student-detail headings each span rows 0–3 in their own column, so row 4
            // stays free for the column numbers.
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Фамилия,имя,отчество экзаменуемого"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRowSpan(border, 4);
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Число, месяц,год рождения"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRowSpan(border, 4);
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Кате-го-рия СМ"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 3);
            Grid.SetRowSpan(border, 4);
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Образовательное учреждение"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 4);
            Grid.SetRowSpan(border, 4);
            // This cell spans columns 5–12, covering both the theory block (5–10) and the
            // practical block (11–12).
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Результаты экзаменов"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 5);
            Grid.SetColumnSpan(border, 8);
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Теоретический"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 5);
            Grid.SetColumnSpan(border, 6);
            Grid.SetRow(border, 1);
            // The practical heading spans rows 1–2 because it has no subject row beneath it, so
            // its sub-headings in row 3 line up with the theory ones.
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Практический"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 11);
            Grid.SetColumnSpan(border, 2);
            Grid.SetRow(border, 1);
            Grid.SetRowSpan(border, 2);

            // Each subject covers two columns: attempt then result, at 5–6, 7–8 and 9–10, matching
            // the order in which GetStudentRow fills them.
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "По эксплуатации"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 5);
            Grid.SetColumnSpan(border, 2);
            Grid.SetRow(border, 2);
            Grid.SetRowSpan(border, 1);
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "По безопасной эксплуатации"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 7);
            Grid.SetColumnSpan(border, 2);
            Grid.SetRow(border, 2);
            Grid.SetRowSpan(border, 1);
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "По ПДД"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 9);
            Grid.SetColumnSpan(border, 2);
            Grid.SetRow(border, 2);
            Grid.SetRowSpan(border, 1);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Первично или повторно"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 5);
            Grid.SetRow(border, 3);
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Сдал, не сдал"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 6);
            Grid.SetRow(border, 3);
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Первично или повторно"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 7);
            Grid.SetRow(border, 3);
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Сдал, не сдал"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 8);
            Grid.SetRow(border, 3);
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Первично или повторно"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 9);
            Grid.SetRow(border, 3);
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Сдал, не сдал"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 10);
            Grid.SetRow(border, 3);
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Первично или повторно"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 11);
            Grid.SetRow(border, 3);
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("", "Сдал, не сдал"));
            tableTitle.Children.Add(border);
            Grid.SetColumn(border, 12);
            Grid.SetRow(border, 3);

            // Numbers 1–13 go into columns 0–12, one per column.
            for (int i = 1; i <= 13; i++)
            {
                border = GenerateUtils.GetNewBorder(i.ToString());
                tableTitle.Children.Add(border);
                Grid.SetColumn(border, i - 1);
                Grid.SetRow(border, 4);
            }

            // Fixed widths add up to 738 units: 27+94+72+27+94 for the details plus 8×53 for the
            // result columns. GetStudentRow copies these values, so changing one here changes
            // every row.
            tableTitle.ColumnDefinitions[0].Width = new System.Windows.GridLength(27);
            tableTitle.ColumnDefinitions[1].Width = new System.Windows.GridLength(94);
            tableTitle.ColumnDefinitions[2].Width = new System.Windows.GridLength(72);
            tableTitle.ColumnDefinitions[3].Width = new System.Windows.GridLength(27);
            tableTitle.ColumnDefinitions[4].Width = new System.Windows.GridLength(94);
            tableTitle.ColumnDefinitions[5].Width = new System.Windows.GridLength(53);
            tableTitle.ColumnDefinitions[6].Width = new System.Windows.GridLength(53);
            tableTitle.ColumnDefinitions[7].Width = new System.Windows.GridLength(53);
            tableTitle.ColumnDefinitions[8].Width = new System.Windows.GridLength(53);
            tableTitle.ColumnDefinitions[9].Width = new System.Windows.GridLength(53);
            tableTitle.ColumnDefinitions[10].Width = new System.Windows.GridLength(53);
            tableTitle.ColumnDefinitions[11].Width = new System.Windows.GridLength(53);
            tableTitle.ColumnDefinitions[12].Width = new System.Windows.GridLength(53);

            return tableTitle;
        }
        /// <summary>
        /// The row is built from the first entry of the student's group for the personal details.
        /// For each theory subject it picks the first entry whose test type name matches. index is
        /// the printed row number, supplied by the caller.
        /// </summary>
        protected override System.Windows.Controls.Grid GetStudentRow(int index, System.Linq.IGrouping<Student, ExamArchiveEntry> examArchives, Grid titleTable)
        {
            Grid grid = new Grid();
            // The column count and, below, the widths are taken from titleTable, so the row stays
            // aligned with whatever header is passed in.
            while (grid.ColumnDefinitions.Count<titleTable.ColumnDefinitions.Count)
                grid.ColumnDefinitions.Add(new ColumnDefinition() { });

           // The invariant culture keeps the row number free of any locale-specific digits or
           // separators.
           Border border = GenerateUtils.GetNewBorder(index.ToString(System.Globalization.CultureInfo.InvariantCulture));
            grid.Children.Add(border);
            Grid.SetColumn(border, 0);

            for (int i=0;i< titleTable.ColumnDefinitions.Count;i++)
            {
                grid.ColumnDefinitions[i].Width = titleTable.ColumnDefinitions[i].Width ;
            }
            
            // The name is the only left-aligned cell, with a margin of 5 so the text does not
            // touch the border.
            border = GenerateUtils.GetNewBorder(examArchives.First().StudentDisplayName);
            (border.Child as TextBlock).TextAlignment = System.Windows.TextAlignment.Left;
            (border.Child as TextBlock).Margin = new System.Windows.Thickness(5);
            grid.Children.Add(border);
            Grid.SetColumn(border, 1);
            border = GenerateUtils.GetNewBorder(examArchives.First().Birthday.ToShortDateString());
            grid.Children.Add(border);
            Grid.SetColumn(border, 2);

            // First with a predicate throws InvalidOperationException if StudentCategories has no
            // key equal to the entry's VehicleCategory, so every category stored in the archive
            // needs a matching entry.
            border = GenerateUtils.GetNewBorder(Database.StudentCategories.First(e => e.Key == examArchives.First().VehicleCategory).Value);
            grid.Children.Add(border);
            Grid.SetColumn(border, 3);
            border = GenerateUtils.GetNewBorder(examArchives.First().SchoolName);
            grid.Children.Add(border);
            Grid.SetColumn(border, 4);

            ExamArchiveEntry examArchive;
            // FirstOrDefault returns null when the student has no entry for this test type; both
            // cells for the subject then stay empty rather than showing a mark.
            examArchive = examArchives.FirstOrDefault(ea => ea.TestType.Name == "Эксплуатация машин и оборудования по выбранной категории");
            string text="";
            // An AttemptNumber above 1 counts as a repeat attempt. For example, 2 gives the repeat
            // label, while 1 or 0 gives the first-attempt label.
            if (examArchive != null)
            { text = examArchive.AttemptNumber > 1 ? Language.Instance.Get("PrintForm.Second", "повторно") : Language.Instance.Get("PrintForm.First", "первично"); }
            border = GenerateUtils.GetNewBorder(text);
            grid.Children.Add(border);
            Grid.SetColumn(border, 5);
            // text is reset before each cell so a value from the previous subject cannot carry
            // over when examArchive is null.
            text = "";
            if (examArchive != null)
            { text = examArchive.ExamResult ? Language.Instance.Get("PrintForm.Make", "Cдал") : Language.Instance.Get("PrintForm.ReportUnDone", "Не сдал"); }
            border = GenerateUtils.GetNewBorder(text);
            grid.Children.Add(border);
            Grid.SetColumn(border, 6);
            
            // The second subject uses the same two-cell pattern, in columns 7–8.
            examArchive = examArchives.FirstOrDefault(ea => ea.TestType.Name == "Безопасная эксплуатация самоходных машин");

            text = "";
            if (examArchive != null)
            {
                text= examArchive.AttemptNumber > 1 ? Language.Instance.Get("PrintForm.Second", "повторно") : Language.Instance.Get("PrintForm.First", "первично"); }
            border = GenerateUtils.GetNewBorder(text);
            grid.Children.Add(border);
            Grid.SetColumn(border, 7);
            text = "";
            if (examArchive != null)
            {
                text = examArchive.ExamResult ? Language.Instance.Get("PrintForm.Make", "Cдал") : Language.Instance.Get("PrintForm.ReportUnDone", "Не сдал");}
            
            border = GenerateUtils.GetNewBorder(text);
            grid.Children.Add(border);
            Grid.SetColumn(border, 8);
            
            // The third subject fills columns 9–10.
            examArchive = examArchives.FirstOrDefault(ea => ea.TestType.Name == "Правила дорожного движения");

            text = "";
            if (examArchive != null)
            {
                text = examArchive.AttemptNumber > 1 ? Language.Instance.Get("PrintForm.Second", "повторно") : Language.Instance.Get("PrintForm.First", "первично"); 
            }
            border = GenerateUtils.GetNewBorder(text);
            grid.Children.Add(border);
            Grid.SetColumn(border, 9);
            text = "";
            if (examArchive != null)
                { text = examArchive.ExamResult ? Language.Instance.Get("PrintForm.Make", "Cдал") : Language.Instance.Get("PrintForm.ReportUnDone", "Не сдал");}
            
                border = GenerateUtils.GetNewBorder(text);
            grid.Children.Add(border);
            Grid.SetColumn(border, 10);
            // The practical columns 11 and 12 always get empty bordered cells, so the row keeps
            // all 13 borders with nothing written in them.
            border = GenerateUtils.GetNewBorder("");
            grid.Children.Add(border);
            Grid.SetColumn(border, 11);
            border = GenerateUtils.GetNewBorder("");
            grid.Children.Add(border);
            Grid.SetColumn(border, 12);
            return grid;

        }
       }
}
