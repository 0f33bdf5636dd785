/*
 * Builds one printable practical-exam sheet from an exam archive entry and adds it to a fixed
 * document as a page. The constructor builds the whole visual tree once and keeps it in
 * PracticeCard, so AppendToDocument only places that prebuilt element and the sheet reflects the
 * entry as it was at construction. GenerateCardPraktik stacks a title, a header, a check-mark
 * legend, the skill table and two footer panels in a two-column grid. The skill table has 19
 * numbered rows, each with an empty square and a skill text looked up by key in Language.Instance
 * with a default argument.
 */
namespace Dorleria.NetExam.Templates
{
    using Dorleria.NetExam.Common;
    using Dorleria.NetExam.DB.Entities;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    internal class DocumentInitialSkillPracticeCardBCDE : DocumentTemplate
    {
        /// <summary>
        /// Holds the finished card built in the constructor and reused by AppendToDocument.
        /// </summary>
        protected System.Windows.FrameworkElement PracticeCard;

        /// <summary>
        /// Side length of the empty square drawn in each skill row, in WPF device-independent
        /// units.
        /// </summary>
        private const int m_borderBoxSize = 13;

        public DocumentInitialSkillPracticeCardBCDE(ExamArchiveEntry examArchive)
        {
            PracticeCard = GenerateCardPraktik(examArchive);
        }

        public override void AppendToDocument(FixedDocument doc)
        {
            // Passes the prebuilt card and the document to GenerateUtils.new_page, so no layout
            // work happens here.
            GenerateUtils.new_page(doc, PracticeCard);
        }

        protected System.Windows.FrameworkElement GenerateCardPraktik(ExamArchiveEntry examArchive)
        {
            //create head
            Grid mainTable = new Grid
            {
                Width = 730
            };

            // Starts at 1 because the title keeps the default row 0. The header then takes row 1,
            // the legend row 2, the table row 3, the inspector footer row 4 and the student footer
            // row 5.
            int rowCount = 1;
            // Adds 18 rows, since the loop runs while the count is 17 or less. Each row is Auto
            // and sizes to its content.
            while (mainTable.RowDefinitions.Count <= 17)
            {
                mainTable.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            while (mainTable.ColumnDefinitions.Count < 2)
            {
                mainTable.ColumnDefinitions.Add(new ColumnDefinition());
            }

            //header
            string titleBaseLine = Language.Instance.Get("DocumentInitialSkillPracticeCard.ReportTitleSecondBaseLine1", "ПРОВЕДЕНИЯ ПРАКТИЧЕСКОГО ЭКЗАМЕНА НА ПРАВО УПРАВЛЕНИЯ ТРАНСПОРТНЫМИ")
                + "\n" + Language.Instance.Get("DocumentInitialSkillPracticeCard.ReportTitleSecondBaseLine2BCDE", "СРЕДСТВАМИ КАТЕГОРИЙ \"В\", \"С\", \"D\", \"BE\", \"СЕ\" И \"DE\" И ПОДКАТЕГОРИЙ \"C1\", \"D1\", \"С1Е\" И \"D1E\"");
            // The two leading newlines leave blank lines above the title text.
            TextBlock txbTitle = GenerateUtils.GetTextBlock("\n\n" + Language.Instance.Get("PrintForm.ReportTitleFirst", "ЭКЗАМЕНАЦИОННЫЙ ЛИСТ") + "\n" + titleBaseLine);
            txbTitle.FontSize = 14;
            txbTitle.FontWeight = FontWeights.Bold;
            txbTitle.Margin = new Thickness(0, 0, 0, 10);
            txbTitle.MaxWidth = 650;
            mainTable.Children.Add(txbTitle);
            // The title is never given a row, so it stays in row 0 and spans both columns.
            Grid.SetColumnSpan(txbTitle, 2);

            Panel header = GetHeaderTable(examArchive);
            mainTable.Children.Add(header);
            header.Margin = new Thickness(0, 5, 0, 5);
            Grid.SetRow(header, rowCount++);
            Grid.SetColumnSpan(header, 2);

            txbTitle = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportСheckMark", "V - отметка о проверке навыка"));
            txbTitle.FontSize = 14;
            txbTitle.FontWeight = FontWeights.Bold;
            mainTable.Children.Add(txbTitle);
            // The legend is placed in column 1 only, so it sits in the right half of the grid
            // instead of spanning it.
            Grid.SetColumn(txbTitle, 1);
            Grid.SetRow(txbTitle, rowCount++);

            FrameworkElement section01 = GenerateExamCardPractice1Table(examArchive);
            mainTable.Children.Add(section01);
            section01.Margin = new Thickness(0, 5, 0, 5);
            Grid.SetRow(section01, rowCount++);
            Grid.SetColumnSpan(section01, 2);

            Panel footerInspector = GetFooterInspector(examArchive, false);
            footerInspector.Margin = new Thickness(0, 10, 0, 0);
            mainTable.Children.Add(footerInspector);
            Grid.SetRow(footerInspector, rowCount++);
            Grid.SetColumnSpan(footerInspector, 2);

            footerInspector = GetFooterStudent(examArchive);
            footerInspector.Margin = new Thickness(0, 10, 0, 0);
            mainTable.Children.Add(footerInspector);
            // The counter is not incremented here because this is the last element placed.
            Grid.SetRow(footerInspector, rowCount);
            Grid.SetColumnSpan(footerInspector, 2);

            return mainTable;
        }

        protected FrameworkElement GenerateExamCardPractice1Table(ExamArchiveEntry examArchive)
        {
            Grid mainTable = new Grid();
            // Row 0 holds the column captions and rows 1 to 19 hold the skills, all with at least
            // 25 units of height.
            while (mainTable.RowDefinitions.Count < 21)
            {
                mainTable.RowDefinitions.Add(new RowDefinition { MinHeight = 25 });
            }
            // Only columns 0 to 2 receive content below, so the remaining columns add just their
            // minimum width.
            while (mainTable.ColumnDefinitions.Count < 9)
            {
                mainTable.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 29.1 });
            }
            mainTable.ColumnDefinitions[0].MaxWidth = 50;
            mainTable.ColumnDefinitions[1].MaxWidth = 50;
            mainTable.ColumnDefinitions[1].MinWidth = 50;
            // Widens the skill-text column so the long descriptions have room.
            mainTable.ColumnDefinitions[2].MinWidth = 650;

            Border tb = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.SubParamNo", "N п/п"));
            mainTable.Children.Add(tb);

            tb = GenerateUtils.GetNewBorder("");
            mainTable.Children.Add(tb);
            Grid.SetColumn(tb, 1);

            tb = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.SkillListTableCaptionLine", "Навыки управления транспортным средством, подлежащие проверке"));
            mainTable.Children.Add(tb);
            Grid.SetColumn(tb, 2);
      
            // i is the zero-based skill index. It gives grid rows 1 to 19 and labels "1.1" to
            // "1.19".
            for (int i = 0; i < 19; i++)
            {
                int rowNumber = 1 + i;
                tb = GenerateUtils.GetNewBorder(string.Format("1.{0}", rowNumber));
                mainTable.Children.Add(tb);
                Grid.SetRow(tb, rowNumber);
                Grid.SetColumn(tb, 0);

                tb = GenerateUtils.GetNewBorder("");
                // An empty 13 by 13 square nested inside the cell border, left blank to be ticked
                // by hand.
                Border checkBox = GenerateUtils.GetNewBorder("");
                checkBox.Height = m_borderBoxSize;
                checkBox.Width = m_borderBoxSize;
                tb.Child = checkBox;
                mainTable.Children.Add(tb);
                Grid.SetRow(tb, rowNumber);
                Grid.SetColumn(tb, 1);

                // The description text gets a 5-unit margin, left alignment and wrapping so long
                // texts stay inside the wide column.
                tb = GenerateUtils.GetNewBorder(GetFailDescription(i));
                (tb.Child as TextBlock).Margin = new Thickness(5);
                (tb.Child as TextBlock).TextAlignment = TextAlignment.Left;
                (tb.Child as TextBlock).TextWrapping = TextWrapping.Wrap;
                mainTable.Children.Add(tb);
                Grid.SetRow(tb, rowNumber);
                Grid.SetColumn(tb, 2);
            }

            return mainTable;
        }

        protected string GetFailDescription(int skillId)
        {
            // The key uses a two-digit, one-based number: index 0 gives ManagementSkill_01 and
            // index 18 gives ManagementSkill_19. The default argument is read from
            // defaultManagementSkill at the zero-based index.
            return Language.Instance.Get(string.Format("DocumentInitialSkillPracticeCard.ManagementSkill_{0:D2}", skillId + 1)
                , defaultManagementSkill[skillId]);
        }
    }
}
