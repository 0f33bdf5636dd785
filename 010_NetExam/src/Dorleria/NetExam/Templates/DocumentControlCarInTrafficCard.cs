/*
 * Builds a three-page exam card as WPF grids while the object is constructed, then adds those
 * pages to a FixedDocument in the same order when AppendToDocument is called. The first page holds
 * a localized title, an exam header, a 19-item skill checklist and two signature footers. The
 * second and third pages split the defaultFailDescriptionBCDE error table between them: entries 0
 * to 25 go on the second page and the rest on the third. Both are made by filling a XAML row
 * template once per entry and parsing the finished markup.
 */
using Dorleria.NetExam.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Dorleria.NetExam.Templates
{
    class DocumentControlCarInTrafficCard : DocumentTemplate
    {
        /// <summary>
        /// Pages in print order; filled once by the constructor and only read afterwards.
        /// </summary>
        protected List<FrameworkElement> m_pages;
        /// <summary>
        /// Side length of each empty tick box, used both in the generated XAML markup and on the
        /// first page's checklist boxes.
        /// </summary>
        const int m_borderBoxSize = 13;
        public DocumentControlCarInTrafficCard(DB.Entities.ExamArchiveEntry examArchive)
            : base()
        {
            // The list must exist before GenerateCardPraktik runs, because every page builder
            // appends to it.
            m_pages = new List<FrameworkElement>();
            GenerateCardPraktik(examArchive);
        }

        /// <summary>
        /// Each page is added in list order, so the printed order is first, second, third.
        /// </summary>
        public override void AppendToDocument(FixedDocument doc)
        {
            foreach (var page in m_pages)
            {
                GenerateUtils.new_page(doc, page);
            }
        }

        /// <summary>
        /// The call order sets the page order in m_pages; reordering these calls reorders the
        /// printed pages.
        /// </summary>
        protected void GenerateCardPraktik(DB.Entities.ExamArchiveEntry examArchive)
        {
            CreateFirstPage(examArchive);
            CreateSecondPage();
            CreatedThirdPage(examArchive);
        }

        private void CreateFirstPage(DB.Entities.ExamArchiveEntry examArchive)
        {
            // Every page uses the same 730-unit width, so all pages line up when printed.
            Grid grid = new Grid
            {
                Width = 730,
            };
            // Row 0 is reserved for the title, so placed content starts at row 1 and ends at row 5
            // (header, check-mark note, checklist, inspector footer, student footer).
            int row = 1;

            // Adds rows until there are 18 (indices 0 to 17), more than the six this page uses;
            // the extra Auto rows stay empty.
            while (grid.RowDefinitions.Count <= 17)
            {
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto,
                });
            }

            while (grid.ColumnDefinitions.Count < 2)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            // The two localized lines are joined with a newline so the category list prints on its
            // own line under the first line.
            string title = Dorleria.NetExam.Common.Language.Instance.Get(
                "DocumentInitialSkillPracticeCard.ReportTitleSecondBaseLine1",
                "ПРОВЕДЕНИЯ ПРАКТИЧЕСКОГО ЭКЗАМЕНА НА ПРАВО УПРАВЛЕНИЯ ТРАНСПОРТНЫМИ") + "\n" + Dorleria.NetExam.Common.Language.Instance.Get(
                "DocumentInitialSkillPracticeCard.ReportTitleSecondBaseLineBCDE",
                "СРЕДСТВАМИ КАТЕГОРИЙ \"В\", \"С\", \"D\", \"BE\", \"СЕ\" И \"DE\" И ПОДКАТЕГОРИЙ \"C1\", \"D1\", \"С1Е\" И \"D1E\"");

            var textBlock = GenerateUtils.GetTextBlock(
                "\n\n" + Language.Instance.Get(
                    "PrintForm.ReportTitleFirst",
                    "ЭКЗАМЕНАЦИОННЫЙ ЛИСТ") + "\n"
                    + title);

            textBlock.FontSize = 14;
            textBlock.FontWeight = FontWeights.Bold;
            textBlock.Margin = new Thickness(0, 0, 0, 10);
            textBlock.MaxWidth = 650;

            grid.Children.Add(textBlock);
            Grid.SetColumnSpan(textBlock, 2);

            Panel myHeaderTable = GetHeaderTable(examArchive);

            grid.Children.Add(myHeaderTable);
            myHeaderTable.Margin = new Thickness(0, 5, 0, 5);

            Grid.SetRow(myHeaderTable, row++);
            Grid.SetColumnSpan(myHeaderTable, 2);

            // The check-mark legend goes only in column 1 of row 2, so it prints on the right half
            // above the checklist.
            textBlock = GenerateUtils.GetTextBlock(Dorleria.NetExam.Common.Language.Instance.Get("PrintForm.ReportСheckMark", "V - отметка о проверке навыка"));
            textBlock.FontSize = 14;
            textBlock.FontWeight = FontWeights.Bold;

            grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 1);
            Grid.SetRow(textBlock, row++);

            FrameworkElement testTable = GenerateExamCardPractice1Table(examArchive);

            grid.Children.Add(testTable);
            testTable.Margin = new Thickness(0, 5, 0, 5);

            Grid.SetRow(testTable, row++);
            Grid.SetColumnSpan(testTable, 2);

            Panel myFooter = GetFooterInspector(examArchive, false);
            myFooter.Margin = new Thickness(0, 10, 0, 0);

            grid.Children.Add(myFooter);
            Grid.SetRow(myFooter, row++);
            Grid.SetColumnSpan(myFooter, 2);

            myFooter = GetFooterStudent(examArchive);
            myFooter.Margin = new Thickness(0, 10, 0, 0);

            grid.Children.Add(myFooter);
            // The last row is set without incrementing, so row ends at 5.
            Grid.SetRow(myFooter, row);
            Grid.SetColumnSpan(myFooter, 2);

            m_pages.Add(grid);
        }

        /// <summary>
        /// Row 0 is left empty; its MinHeight of 20 keeps a gap at the top of the page.
        /// </summary>
        private void CreatedThirdPage(DB.Entities.ExamArchiveEntry examArchive)
        {
            int row = 1;

            Grid newGrid = new Grid
            {
                Width = 730,
            };

            while (newGrid.RowDefinitions.Count <= 10)
            {
                newGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto,
                    MinHeight = 20,
                });
            }

            while (newGrid.ColumnDefinitions.Count < 2)
                newGrid.ColumnDefinitions.Add(new ColumnDefinition());

            // Continues the error table from entry 26 through the last entry, so together with the
            // second page's 0 to 25 it covers each entry once. This requires the table to hold
            // more than 26 entries; otherwise the range is empty or reversed and no rows are
            // generated.
            FrameworkElement testTable = GetControlGrid(26, defaultFailDescriptionBCDE.Length - 1);
            newGrid.Children.Add(testTable);
            testTable.Margin = new Thickness(0, 0, 0, 10);
            Grid.SetRow(testTable, row++);
            Grid.SetColumnSpan(testTable, 2);

            Panel myFooterResult = GetFooterResult();
            myFooterResult.Margin = new Thickness(0, 10, 0, 0);

            newGrid.Children.Add(myFooterResult);
            Grid.SetRow(myFooterResult, row++);
            Grid.SetColumnSpan(myFooterResult, 2);

            Panel myInspectorComment = GetInspectorComment();
            myInspectorComment.Margin = new Thickness(0, 10, 0, 0);

            newGrid.Children.Add(myInspectorComment);
            Grid.SetRow(myInspectorComment, row++);
            Grid.SetColumnSpan(myInspectorComment, 2);

            Panel myFooter = GetFooterInspector(examArchive, false);
            myFooter.Margin = new Thickness(0, 10, 0, 0);

            newGrid.Children.Add(myFooter);
            Grid.SetRow(myFooter, row++);
            Grid.SetColumnSpan(myFooter, 2);

            myFooter = GetFooterStudent(examArchive);
            myFooter.Margin = new Thickness(0, 10, 0, 0);

            newGrid.Children.Add(myFooter);
            Grid.SetRow(myFooter, row);
            Grid.SetColumnSpan(myFooter, 2);

            m_pages.Add(newGrid);
        }

        /// <summary>
        /// Same two-column layout as the first page, but the title carries no header; the legend
        /// and entries 0 to 25 of the error table follow it.
        /// </summary>
        private void CreateSecondPage()
        {
            Grid grid = new Grid
            {
                Width = 730,
            };

            // Creates 13 Auto rows; only rows 0 to 2 receive content.
            while (grid.RowDefinitions.Count <= 12)
            {
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });
            }

            while (grid.ColumnDefinitions.Count < 2)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            var textBlock = GenerateUtils.GetTextBlock(
                "\n\n" + Language.Instance.Get(
                    "PrintForm.ReportTitleFirstBCDE",
                    "ОШИБКИ И НАРУШЕНИЯ, ДОПУЩЕННЫЕ В ПРОЦЕССЕ ЭКЗАМЕНА"));

            textBlock.FontSize = 14;
            textBlock.FontWeight = FontWeights.Bold;
            textBlock.Margin = new Thickness(0, 0, 0, 10);
            textBlock.MaxWidth = 490;

            grid.Children.Add(textBlock);
            Grid.SetColumnSpan(textBlock, 2);

            // Tracks the row for the legend (1) and then for the table (2); the title keeps the
            // default row 0.
            int row_table = 1;
            textBlock = GenerateUtils.GetTextBlock(Dorleria.NetExam.Common.Language.Instance.Get("PrintForm.ReportСheckMark", "V - отметка о проверке навыка"));
            textBlock.FontSize = 14;
            textBlock.FontWeight = FontWeights.Bold;

            grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 1);
            Grid.SetRow(textBlock, row_table++);

            FrameworkElement testTable = GetControlGrid(0, 25);
            grid.Children.Add(testTable);
            testTable.Margin = new Thickness(0, 0, 0, 10);

            Grid.SetRow(testTable, row_table);
            Grid.SetColumnSpan(testTable, 2);

            m_pages.Add(grid);
        }

        /// <summary>
        /// Builds the markup for entries from through to, both inclusive, then parses it into a
        /// Grid. For example, (0, 25) gives 26 rows. Because of the as cast, the result is null if
        /// the parsed root is not a Grid.
        /// </summary>
        protected Grid GetControlGrid(int from, int to)
        {
            string template = Dorleria.NetExam.Properties.Resources.CardPractik2_template_marks_row;

            StringBuilder sb = new StringBuilder();

            for (int row = from; row <= to; row++)
            {
                new_row(sb, template, row, null, false);
            }

            // All generated rows replace the single %***% placeholder in the CardPractik2
            // resource, so the rows only become valid XAML inside that container.
            return XamlReader.Parse(Dorleria.NetExam.Properties.Resources.CardPractik2.Replace("%***%", sb.ToString())) as Grid;
        }

        /// <summary>
        /// Appends one filled copy of the row template for the table entry at index row. %y%
        /// receives the zero-based index itself, for example row 26 becomes "26".
        /// </summary>
        protected void new_row(StringBuilder s, string template, int row, int? mistakeScale, bool pddItem)
        {
            string text_col2 = "<StackPanel Orientation=\"Horizontal\" HorizontalAlignment = \"Center\" VerticalAlignment = \"Center\">\n";

            // Adds one empty 13x13 box per unit of the entry's category; a category of 3 gives
            // three boxes side by side, and 0 gives an empty StackPanel.
            for (int i = 0; i < defaultFailDescriptionBCDE[row].category; i++)
            {
                text_col2 += String.Format("<Border Width = \"{0}\" Height = \"{1}\" Margin = \"1\"/>\n", m_borderBoxSize, m_borderBoxSize);
            }
            
            text_col2 += "</StackPanel>";

            // The entry's number and description are pasted into the template as raw text, next to
            // the generated box markup.
            s.Append(template
                .Replace("%y%", row.ToString(CultureInfo.InvariantCulture))
                .Replace("%text_col0%", defaultFailDescriptionBCDE[row].number)
                .Replace("%text_col1%", defaultFailDescriptionBCDE[row].failDescription)
                .Replace("%text_col2%", text_col2)
            );
        }

        /// <summary>
        /// Lays out the first page's checklist: a header row, then 19 numbered rows (1.1 to 1.19),
        /// each with an empty tick box and a description. Rows run 0 to 19 of the 21 defined, so
        /// row 20 stays empty.
        /// </summary>
        protected FrameworkElement GenerateExamCardPractice1Table(DB.Entities.ExamArchiveEntry examArchive)
        {
            Grid grid = new Grid();

            while (grid.RowDefinitions.Count < 21)
            {
                grid.RowDefinitions.Add(new RowDefinition
                {
                    MinHeight = 25
                });
            }

            // Nine columns with a minimum width of 29.1 are created, but only columns 0 to 2 get
            // content.
            while (grid.ColumnDefinitions.Count < 9)
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    MinWidth = 29.1,
                });

            // Column 0 is capped at 50 and column 1 is fixed at exactly 50, while column 2 is at
            // least 650 wide so long skill descriptions have room.
            grid.ColumnDefinitions[0].MaxWidth = 50;
            grid.ColumnDefinitions[1].MaxWidth = 50;
            grid.ColumnDefinitions[1].MinWidth = 50;
            grid.ColumnDefinitions[2].MinWidth = 650;

            var border = GenerateUtils.GetNewBorder(Dorleria.NetExam.Common.Language.Instance.Get("DocumentInitialSkillPracticeCard.SubParamNo", "N п/п"));
            grid.Children.Add(border);

            border = GenerateUtils.GetNewBorder("");
            grid.Children.Add(border);
            Grid.SetColumn(border, 1);

            border = GenerateUtils.GetNewBorder(Dorleria.NetExam.Common.Language.Instance.Get("DocumentInitialSkillPracticeCard.SkillListTableCaptionLine", "Навыки управления транспортным средством, подлежащие проверке"));
            grid.Children.Add(border);
            Grid.SetColumn(border, 2);

            // Loop index row is zero-based and selects the description; rowNum shifts everything
            // down one grid row below the header, so row 0 prints as "1.1".
            for (int row = 0; row < 19; row++)
            {
                int rowNum = 1 + row;

                border = GenerateUtils.GetNewBorder(string.Format("1.{0}", rowNum));
                grid.Children.Add(border);
                Grid.SetRow(border, rowNum);
                Grid.SetColumn(border, 0);

                // Overriding Height and Width turns the bordered cell into a 13x13 tick box
                // instead of a full cell.
                border = GenerateUtils.GetNewBorder("");
                border.Height = 13;
                border.Width = 13;
                grid.Children.Add(border);
                Grid.SetRow(border, rowNum);
                Grid.SetColumn(border, 1);

                // The casts require GetNewBorder to wrap a TextBlock as its Child; any other child
                // type would throw InvalidCastException here.
                border = GenerateUtils.GetNewBorder(GetFailDescription(row));
                ((TextBlock)border.Child).Margin = new Thickness(5);
                ((TextBlock)border.Child).TextAlignment = TextAlignment.Left;
                ((TextBlock)border.Child).TextWrapping = TextWrapping.Wrap;
                grid.Children.Add(border);
                Grid.SetRow(border, rowNum);
                Grid.SetColumn(border, 2);
            }
            
            return grid;
        }

        /// <summary>
        /// Looks up a localized description whose key suffix is the one-based, two-digit index. For
        /// example, failId 0 gives "_01" and failId 12 gives "_13"; when no translation exists, the
        /// table's own failDescription is used.
        /// </summary>
        protected string GetFailDescription(int failId)
        {
            return Dorleria.NetExam.Common.Language.Instance.Get(
                $"DocumentInitialSkillPracticeCard.defaultFailDescriptionBCDE_{failId + 1:D2}",
                defaultFailDescriptionBCDE[failId].failDescription);
        }
    }
}
