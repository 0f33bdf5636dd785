/*
 * Builds a printable exam protocol as WPF fixed pages. The first page holds a header block with
 * the title, exam date and workplace, followed by the table's column header. Then comes one table
 * row per student archive entry, and a new page starts whenever the measured height passes a
 * limit. The examiner's signature block goes at the end of the last page. The constructor resolves
 * the category and exam services from the Catel service locator and builds every page at once, so
 * the services exist before any student row is built. AppendToDocument later moves the prebuilt
 * pages into a caller's document.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Localization;

namespace Dorleria.NetExam.Templates
{
    /// <summary>
    /// Implements IDocumentGenerator. All layout work happens in the constructor, so an instance
    /// only holds finished pages.
    /// </summary>
    internal class ProtocolExam_Old : IDocumentGenerator
    {
        /// <summary>
        /// Filled once by the constructor and never rebuilt. Each AppendToDocument call adds these
        /// same PageContent instances again.
        /// </summary>
        private List<PageContent> mPages;
        private readonly IStudentCategoryService _studentCategoryService;
        private readonly IExamService _examService;

        /// <summary>
        /// The two services are assigned before GenerateProtokol runs, because GetStudentRow calls
        /// both of them for every row.
        /// </summary>
        public ProtocolExam_Old(ExamArchiveEntry examArchive, IEnumerable<ExamArchiveEntry> examsArchives, Exam currentExam)
        {
            _studentCategoryService = ServiceLocator.Default.ResolveType<IStudentCategoryService>();
            _examService = ServiceLocator.Default.ResolveType<IExamService>();
            mPages = GenerateProtokol(examArchive, examsArchives, currentExam);
        }


        /// <summary>
        /// Adds the pages in the order they were generated: the header page first, then any
        /// overflow pages.
        /// </summary>
        public void AppendToDocument(FixedDocument doc)
        {
            foreach (PageContent page in mPages)
            {
                doc.Pages.Add(page);
            }
        }

        ///<summary>
        /// Создать список pagecontent для 1го протокола.
        ///</summary>
        /// <param name="examArchive">Данные экзамена для определенного студента</param>
        /// <param name="examsArchives">Коллекция данных всех студентов данного экзамена</param>
        public List<PageContent> GenerateProtokol(ExamArchiveEntry examArchive, IEnumerable<ExamArchiveEntry> examsArchives, Exam currentExam)
        {
            List<PageContent> pages = new List<PageContent>();
            // Header block for the first page only. Overflow pages repeat just the column title,
            // not this block.
            Grid frontGrid = new Grid();
            // Eight auto-height rows are created, but only rows 0 to 4 get content. The empty rows
            // collapse to zero height inside the fixed 235 height.
            while (frontGrid.RowDefinitions.Count < 8)
            {
                var rDef = new RowDefinition();
                rDef.Height = GridLength.Auto;
                frontGrid.RowDefinitions.Add(rDef);
            }
            frontGrid.Height = 235;
            // The seven leading line breaks push the title down inside row 0, which leaves blank
            // space at the top of the page.
            var mainTextBlock = GenerateUtils.GetTextBlock("\n\n\n\n\n\n\n" + Language.Instance.Get("PrintForm.ReportProtocol", "ПРОТОКОЛ ПРОВЕДЕНИЯ ЭКЗАМЕНОВ № ____"));
            mainTextBlock.FontSize = 14;
            frontGrid.Children.Add(mainTextBlock);
            // The date reads as quoted day, genitive month name from MonthName, then the year. For
            // example, day 5 of month 3 gives "5" марта followed by the year and "Г.".
            mainTextBlock =
                GenerateUtils.GetTextBlock(string.Format(@"""{0}"" {1} {2} Г.", currentExam.Dt.Day, MonthName(currentExam.Dt.Month), currentExam.Dt.Year));
            mainTextBlock.FontSize = 14;
            frontGrid.Children.Add(mainTextBlock);
            mainTextBlock.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetRow(mainTextBlock, 1);
            // Only the bottom edge gets a 0.5 border, so the workplace appears on an underline
            // with the caption in row 3 beneath it.
            var border = GenerateUtils.GetNewBorder("\n" + examArchive.Workplace);
            border.BorderThickness = new Thickness(0, 0, 0, 0.5);
            ((TextBlock)border.Child).FontSize = 11;
            frontGrid.Children.Add(border);
            Grid.SetRow(border, 2);
            mainTextBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportInspectionOrg", "(наименование подразделения Госавтоинспекции)"));
            mainTextBlock.VerticalAlignment = VerticalAlignment.Top;
            mainTextBlock.FontSize = 11;
            frontGrid.Children.Add(mainTextBlock);
            Grid.SetRow(mainTextBlock, 3);
            mainTextBlock = GenerateUtils.GetTextBlock("\n\n");
            mainTextBlock.VerticalAlignment = VerticalAlignment.Top;
            mainTextBlock.FontSize = 11;
            frontGrid.Children.Add(mainTextBlock);
            Grid.SetRow(mainTextBlock, 4);

            // Vertical stack for the first page: the header grid first, then the column title, and
            // the student rows are appended later.
            StackPanel sp = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical };
            sp.Children.Add(frontGrid);
            sp.Children.Add(GetTitle());

            PageContent page = new PageContent { Child = new FixedPage() };
            page.Child.Children.Add(sp);
            // Offsets the content 20 units from the page's top-left corner. Overflow pages use the
            // same offset.
            FixedPage.SetTop(sp, 20);
            FixedPage.SetLeft(sp, 20);

            pages.Add(page);
            int num = 1;
            // GetTitle builds a new grid with a fixed height of 130, so the start value is 235 +
            // 130 - 50 = 315.
            double height = frontGrid.Height + GetTitle().Height - 50;
            foreach (ExamArchiveEntry exam in examsArchives)
            {
                // Rows are numbered from 1, and numbering continues across pages.
                Grid g = GetStudentRow(num, exam);
                // Measuring with unbounded space gives the row's natural height before it is
                // placed in any visual tree. Text that wraps in the school column makes the row
                // taller.
                g.Measure(new Size(double.MaxValue, double.MaxValue));
                height += g.DesiredSize.Height;
                // Once the running total reaches 950, a new page starts. For example, with rows 40
                // high: 315 + 40n reaches 950 at n = 16. So 15 rows fit on the first page, and the
                // 16th opens page two with the total reset to 130 + 20 + 40 = 190.
                if (height >= 950)
                {
                    // sp is reassigned here, so the row that crossed the limit and all later rows
                    // go onto the new page.
                    sp = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical };
                    sp.Children.Add(GetTitle());
                    page = new PageContent { Child = new FixedPage() };
                    page.Child.Children.Add(sp);
                    FixedPage.SetTop(sp, 20);
                    FixedPage.SetLeft(sp, 20);

                    pages.Add(page);
                    height = GetTitle().Height + 20 + g.DesiredSize.Height;
                }

                // Added to whichever stack is current, so it is the first row on a new page when
                // one was just started.
                sp.Children.Add(g);
                num++;
            }
            // The spacer and signature block go onto the last page's stack without a height check.
            // They can therefore extend below the 950 limit on that page.
            mainTextBlock = GenerateUtils.GetTextBlock("\n\n");
            mainTextBlock.VerticalAlignment = VerticalAlignment.Top;
            mainTextBlock.FontSize = 11;
            sp.Children.Add(mainTextBlock);

            // Two columns: the label takes its natural width, and the remaining star column
            // stretches so the underline fills the rest of the line.
            Grid signGrid = new Grid() { HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch };
            signGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            signGrid.ColumnDefinitions.Add(new ColumnDefinition());
            sp.Children.Add(signGrid);
            mainTextBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportInspector", "Экзаменатор: "));
            mainTextBlock.VerticalAlignment = VerticalAlignment.Top;
            mainTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            mainTextBlock.FontSize = 14;
            signGrid.Children.Add(mainTextBlock);
            StackPanel grandPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
            signGrid.Children.Add(grandPanel);
            Grid.SetColumn(grandPanel, 1);
            // The examiner details come from the single examArchive argument, not from the entries
            // in the collection. The result is job title, status and full name separated by commas
            // and spaces.
            border = GenerateUtils.GetNewBorder(string.Format("{0}, {1}, {2} {3} {4}", examArchive.JobTitle, examArchive.JobStatus, examArchive.InspectorLastName, examArchive.InspectorFirstName, examArchive.InspectorMiddleName));
            // Bottom-only border again draws an underline, with the caption below it in the same
            // vertical panel.
            border.BorderThickness = new Thickness(0, 0, 0, 0.5);
            ((TextBlock)border.Child).FontSize = 11;
            ((TextBlock)border.Child).HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            grandPanel.Children.Add(border);
            mainTextBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportSignInsertor", "(должность, звание, фамилия, имя, отчество)"));
            mainTextBlock.VerticalAlignment = VerticalAlignment.Top;
            mainTextBlock.FontSize = 11;
            grandPanel.Children.Add(mainTextBlock);



            return pages;
        }


        /// <summary>
        /// Builds the two-row column header. The number, name, category and school headers span
        /// both 65-high rows. Each of the three exam headings spans two columns in row 0 and splits
        /// in row 1 into an attempt column and a result column. Every call returns a new grid.
        /// </summary>
        private FrameworkElement GetTitle()
        {
            Grid g = new Grid();
            while (g.ColumnDefinitions.Count < 10)
            {
                g.ColumnDefinitions.Add(new ColumnDefinition());
            }
            while (g.RowDefinitions.Count < 2)
            {
                var rDef = new RowDefinition();
                rDef.Height = new GridLength(65);
                g.RowDefinitions.Add(rDef);
            }
            g.Height = 130;
            // Columns 0 to 3 span both rows, so they read as single tall cells.
            var border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.NumberPP", "№ п/п"));
            g.Children.Add(border);
            Grid.SetRowSpan(border, 2);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportFioStudentAndBirsday", "Ф.И.О., дата рождения"));
            g.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRowSpan(border, 2);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportCategoryTSStudent", "Категория или подкатегория ТС (тип трансмиссии)"));
            g.Children.Add(border);
            Grid.SetColumn(border, 2);
            Grid.SetRowSpan(border, 2);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportEducationOrg", "Образовательное учреждение или иностранное водительское удостоверение"));
            g.Children.Add(border);
            Grid.SetColumn(border, 3);
            Grid.SetRowSpan(border, 2);

            // The theory, skills and road exam groups each occupy a pair of columns: 4–5, 6–7 and
            // 8–9.
            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportTheory", "Теоретический экзамен"));
            g.Children.Add(border);
            Grid.SetColumn(border, 4);
            Grid.SetRow(border, 0);
            Grid.SetColumnSpan(border, 2);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportFirstOrSecond", "первично или повторно"));
            g.Children.Add(border);
            Grid.SetColumn(border, 4);
            Grid.SetRow(border, 1);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportDoneOr", "сдал,") + "\n" + Language.Instance.Get("PrintForm.ReportUndone", "не сдал"));
            g.Children.Add(border);
            Grid.SetColumn(border, 5);
            Grid.SetRow(border, 1);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportPraktik.First", "Экзамен по первоначальным навыкам управления ТС"));
            g.Children.Add(border);
            Grid.SetColumn(border, 6);
            Grid.SetRow(border, 0);
            Grid.SetColumnSpan(border, 2);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportFirstOrSecond", "первично или повторно"));
            g.Children.Add(border);
            Grid.SetColumn(border, 6);
            Grid.SetRow(border, 1);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportDoneOr", "сдал,") + "\n" + Language.Instance.Get("PrintForm.ReportUndone", "не сдал"));
            g.Children.Add(border);
            Grid.SetColumn(border, 7);
            Grid.SetRow(border, 1);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportPraktik.Second", "Экзамен по управлению в условиях дорожного движения"));
            g.Children.Add(border);
            Grid.SetColumn(border, 8);
            Grid.SetRow(border, 0);
            Grid.SetColumnSpan(border, 2);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportFirstOrSecond", "первично или повторно"));
            g.Children.Add(border);
            Grid.SetColumn(border, 8);
            Grid.SetRow(border, 1);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportDoneOr", "сдал,") + "\n" + Language.Instance.Get("PrintForm.ReportUndone", "не сдал"));
            g.Children.Add(border);
            Grid.SetColumn(border, 9);
            Grid.SetRow(border, 1);

            // These ten widths add up to 752 and must match GetStudentRow, otherwise the header
            // and rows would not line up.
            g.ColumnDefinitions[0].Width = new GridLength(22);
            g.ColumnDefinitions[1].Width = new GridLength(170);
            g.ColumnDefinitions[2].Width = new GridLength(72);
            g.ColumnDefinitions[3].Width = new GridLength(170);
            g.ColumnDefinitions[4].Width = new GridLength(53);
            g.ColumnDefinitions[5].Width = new GridLength(53);
            g.ColumnDefinitions[6].Width = new GridLength(53);
            g.ColumnDefinitions[7].Width = new GridLength(53);
            g.ColumnDefinitions[8].Width = new GridLength(53);
            g.ColumnDefinitions[9].Width = new GridLength(53);
            return g;
        }

        /// <summary>
        /// Builds one ten-column table row for an archive entry. It fills the number, name with
        /// birthday, vehicle category, school and the theory attempt and result cells, and leaves
        /// the practical exam cells empty.
        /// </summary>
        private Grid GetStudentRow(int index, ExamArchiveEntry examArchive)
        {
            Grid grid = new Grid();
            while (grid.ColumnDefinitions.Count < 10)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            // Invariant culture keeps the row number free of culture-specific formatting.
            var border = GenerateUtils.GetNewBorder(index.ToString(CultureInfo.InvariantCulture));
            grid.Children.Add(border);
            Grid.SetColumn(border, 0);

            // Same widths as the header grid. Any change has to be made in both places.
            grid.ColumnDefinitions[0].Width = new GridLength(22);
            grid.ColumnDefinitions[1].Width = new GridLength(170);
            grid.ColumnDefinitions[2].Width = new GridLength(72);
            grid.ColumnDefinitions[3].Width = new GridLength(170);
            grid.ColumnDefinitions[4].Width = new GridLength(53);
            grid.ColumnDefinitions[5].Width = new GridLength(53);
            grid.ColumnDefinitions[6].Width = new GridLength(53);
            grid.ColumnDefinitions[7].Width = new GridLength(53);
            grid.ColumnDefinitions[8].Width = new GridLength(53);
            grid.ColumnDefinitions[9].Width = new GridLength(53);

            // The birthday is printed as a short date in the current culture after the display
            // name.
            border = GenerateUtils.GetNewBorder(examArchive.StudentDisplayName + " " + examArchive.Birthday.ToShortDateString());
            grid.Children.Add(border);
            Grid.SetColumn(border, 1);

            // First throws InvalidOperationException if no category has a key equal to the entry's
            // VehicleCategory. The category list is requested again for every row.
            border = GenerateUtils.GetNewBorder(_studentCategoryService.GetStudentCategories().First(e => e.Key == examArchive.VehicleCategory).Value);
            grid.Children.Add(border);
            Grid.SetColumn(border, 2);

            // SchoolLic is expected as two parts joined by ";". A null value, or one that is only
            // ";" after trimming, becomes empty.
            string licenseNum = examArchive.SchoolLic;
            if (licenseNum == null || licenseNum.Trim() == ";")
                licenseNum = string.Empty;
            if (!string.IsNullOrEmpty(licenseNum))
            {
                // Empty parts are dropped. For "12;345", the format string puts the label first,
                // giving "Лиц: 12 № 345". Any other part count leaves the raw SchoolLic text
                // unchanged.
                string[] split = examArchive.SchoolLic.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length == 2)
                    licenseNum = string.Format("{2} {0} № {1}", split[0], split[1], Language.Instance.Get("PrintForm.Lic", "Лиц:"));
            }
            // Without an INN, only the school name is shown, padded with line breaks, and the
            // license text is not printed. With an INN, name, INN and license appear on three
            // lines.
            if (string.IsNullOrEmpty(examArchive.SchoolInn))
                border = GenerateUtils.GetNewBorder("\n" + examArchive.SchoolName + "\n");
            else
                border = GenerateUtils.GetNewBorder(examArchive.SchoolName + "  \n" + Language.Instance.Get("PrintForm.Inn", "ИНН: ") + examArchive.SchoolInn + "\n " + licenseNum);

            grid.Children.Add(border);
            Grid.SetColumn(border, 3);

            // Only AttemptNumber greater than 1 counts as a repeat. Values of 1, 0 or below all
            // print the first-attempt text.
            border = GenerateUtils.GetNewBorder(examArchive.AttemptNumber > 1 ? Language.Instance.Get("PrintForm.Second", "повторно") : Language.Instance.Get("PrintForm.First", "первично"));
            grid.Children.Add(border);
            Grid.SetColumn(border, 4);

            // The pass or fail text comes from ExamIsCorrect for this entry's exam and student,
            // with 1 as its third argument.
            border = GenerateUtils.GetNewBorder(_examService.ExamIsCorrect(examArchive.Exam, examArchive.Student, 1) ? Language.Instance.Get("PrintForm.Make", "Cдал") : Language.Instance.Get("PrintForm.ReportUnDone", "Не сдал"));
            grid.Children.Add(border);
            Grid.SetColumn(border, 5);

            // Вождение отказался от отображения
            border = GenerateUtils.GetNewBorder("");
            grid.Children.Add(border);
            Grid.SetColumn(border, 6);
            // Empty bordered cells still draw outlines, so the row keeps all ten framed columns
            // under the header.
            border = GenerateUtils.GetNewBorder("");
            grid.Children.Add(border);
            Grid.SetColumn(border, 7);
            border = GenerateUtils.GetNewBorder("");
            grid.Children.Add(border);
            Grid.SetColumn(border, 8);
            border = GenerateUtils.GetNewBorder("");
            grid.Children.Add(border);
            Grid.SetColumn(border, 9);

            return grid;
        }

        /// <summary>
        /// Returns the genitive month name through LocalizationService. The Russian text is the
        /// fallback when no localized value is found.
        /// </summary>
        private string MonthName(int index)
        {
            switch (index)
            {
                case 1:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth1", "января");
                case 2:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth2", "февраля");
                case 3:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth3", "марта");
                case 4:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth4", "апреля");
                case 5:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth5", "мая");
                case 6:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth6", "июня");
                case 7:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth7", "июля");
                case 8:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth8", "августа");
                case 9:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth9", "сентября");
                case 10:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth10", "октября");
                case 11:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth11", "ноября");
                case 12:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth12", "декабря");
            }
            // Reached for any index outside 1 to 12. DateTime.Month is always within that range,
            // so the date line above never gets an empty name.
            return "";
        }
    }
}
