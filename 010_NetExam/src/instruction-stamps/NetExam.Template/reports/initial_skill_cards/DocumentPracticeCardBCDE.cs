/*
 * Builds a one-page printed practical-driving-exam sheet and adds it to a fixed document. The
 * constructor lays out the whole card once from an ExamArchive and keeps it in PracticeCard.
 * AppendToDocument only hands that element to GenerateUtils.NewPage. GeneratePracticeCard stacks
 * several parts in one two-column grid: the title, the header table from DocumentTemplate, a
 * check-mark legend, the 19-row skill checklist from GenerateExamCardPractice1Table, and the
 * inspector and student footers. Skill texts come from Language lookups keyed by number, with
 * defaults from DefaultManagementSkill.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Common;
using NetExam.DataAccess.DB.Entities;

namespace NetExam.Template
{
    internal class DocumentInitialSkillPracticeCardBcde : DocumentTemplate, IDocumentGenerator
    {
        /// <summary>
        /// Filled once by the constructor; AppendToDocument passes this same instance on rather
        /// than rebuilding it.
        /// </summary>
        protected FrameworkElement PracticeCard;

        public DocumentInitialSkillPracticeCardBcde(ExamArchive examArchive)
        {
            // examArchive is only read here, while the card is being built.
            PracticeCard = GeneratePracticeCard(examArchive);
        }

        public override void AppendToDocument(FixedDocument doc)
        {
            GenerateUtils.NewPage(doc, PracticeCard);
        }

        /// <summary>
        /// Side length, in WPF device-independent units, of the small square drawn inside each mark
        /// cell of the checklist.
        /// </summary>
        private const int m_borderBoxSize = 13;

        protected FrameworkElement GeneratePracticeCard(ExamArchive examArchive)
        {
            // Children are placed by row index through iCurrentRow, which starts at 1 because the
            // title stays in the default row 0.
            var wrapPanelMain = new Grid() {Width = 730};
            var iCurrentRow = 1;

            // Adds auto-height rows until there are 18 (indices 0 to 17); only rows 0 to 5 receive
            // content, and an auto row with no children takes no height.
            while (wrapPanelMain.RowDefinitions.Count <= 17)
                wrapPanelMain.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Auto});
            while (wrapPanelMain.ColumnDefinitions.Count < 2)
                wrapPanelMain.ColumnDefinitions.Add(new ColumnDefinition());

            // The two title lines are looked up separately and joined with a newline; the second
            // argument of each Get is the default text.
            var reportTitle = Language.Instance.Get("DocumentInitialSkillPracticeCard.ReportTitleSecondBaseLine1", "ПРОВЕДЕНИЯ ПРАКТИЧЕСКОГО ЭКЗАМЕНА НА ПРАВО УПРАВЛЕНИЯ ТРАНСПОРТНЫМИ") +
                              "\n" + Language.Instance.Get("DocumentInitialSkillPracticeCard.ReportTitleSecondBaseLine2BCDE", "СРЕДСТВАМИ КАТЕГОРИЙ \"В\", \"С\", \"D\", \"BE\", \"СЕ\" И \"DE\" И ПОДКАТЕГОРИЙ \"C1\", \"D1\", \"С1Е\" И \"D1E\"");

            // The two leading newlines add space above the title, and MaxWidth limits it to 650 of
            // the grid's 730 units.
            var title = GenerateUtils.GetTextBlock("\n\n" + Language.Instance.Get("PrintForm.ReportTitleFirst", "ЭКЗАМЕНАЦИОННЫЙ ЛИСТ") + "\n" + reportTitle);
            title.FontSize = 14;
            title.FontWeight = FontWeights.Bold;
            title.Margin = new Thickness(0, 0, 0, 10);
            title.MaxWidth = 650;
            wrapPanelMain.Children.Add(title);
            Grid.SetColumnSpan(title, 2);

            var headerTable = GetHeaderTable(examArchive);
            wrapPanelMain.Children.Add(headerTable);
            headerTable.Margin = new Thickness(0, 5, 0, 5);
            Grid.SetRow(headerTable, iCurrentRow++);
            Grid.SetColumnSpan(headerTable, 2);

            // The legend goes only in column 1 of row 2, the right half of the two equal star
            // columns, just above the checklist.
            var jBcde = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportСheckMark", "V - отметка о проверке навыка"));
            jBcde.FontSize = 14;
            jBcde.FontWeight = FontWeights.Bold;
            wrapPanelMain.Children.Add(jBcde);
            Grid.SetColumn(jBcde, 1);
            // Rows so far are 0 title, 1 header, 2 legend, so the checklist lands in row 3.
            Grid.SetRow(jBcde, iCurrentRow++);

            var examCardTable1 = GenerateExamCardPractice1Table(examArchive);
            wrapPanelMain.Children.Add(examCardTable1);
            examCardTable1.Margin = new Thickness(0, 5, 0, 5);
            Grid.SetRow(examCardTable1, iCurrentRow++);
            Grid.SetColumnSpan(examCardTable1, 2);

            var footerInspector = GetFooterInspector(examArchive, false);
            footerInspector.Margin = new Thickness(0, 10, 0, 0);
            wrapPanelMain.Children.Add(footerInspector);
            Grid.SetRow(footerInspector, iCurrentRow++);
            Grid.SetColumnSpan(footerInspector, 2);

            // The variable is reused for the student footer, which takes row 5 without a further
            // increment because it is the last element.
            footerInspector = GetFooterStudent(examArchive);
            footerInspector.Margin = new Thickness(0, 10, 0, 0);
            wrapPanelMain.Children.Add(footerInspector);
            Grid.SetRow(footerInspector, iCurrentRow);
            Grid.SetColumnSpan(footerInspector, 2);

            return wrapPanelMain;
        }

        protected FrameworkElement GenerateExamCardPractice1Table(ExamArchive examArchive)
        {
            var mainTable = new Grid();

            // 21 rows of at least 25 units: row 0 holds the captions and rows 1 to 19 hold the 19
            // skills.
            while (mainTable.RowDefinitions.Count < (0 + 20 + 1))
                mainTable.RowDefinitions.Add(new RowDefinition() {MinHeight = 25});
            while (mainTable.ColumnDefinitions.Count < (0 + 4 + 5))
                mainTable.ColumnDefinitions.Add(new ColumnDefinition() {MinWidth = 29.1});

            // Column 0 (item numbers) is capped at 50. Column 1 (mark boxes) is pinned to exactly
            // 50 by equal min and max. Column 2 (skill text) gets at least 650.
            mainTable.ColumnDefinitions[0].MaxWidth = 50;
            mainTable.ColumnDefinitions[1].MaxWidth = 50;
            mainTable.ColumnDefinitions[1].MinWidth = 50;
            mainTable.ColumnDefinitions[2].MinWidth = 650;

            var tableHeader = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.SubParamNo", "N п/п"));
            mainTable.Children.Add(tableHeader);
            // An empty caption cell over the mark column keeps the header row bordered across all
            // three filled columns.
            tableHeader = GenerateUtils.GetNewBorder("");
            mainTable.Children.Add(tableHeader);
            Grid.SetColumn(tableHeader, 1);

            tableHeader = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.SkillListTableCaptionLine", "Навыки управления транспортным средством, подлежащие проверке"));
            mainTable.Children.Add(tableHeader);
            Grid.SetColumn(tableHeader, 2);

            // i is 0-based while the grid row and printed number are 1-based. For example, i = 0
            // gives row 1 labelled "1.1", and i = 18 gives row 19 labelled "1.19".
            for (var i = 0; i < (19); i++)
            {
                var rowIdx = 1 + i;
                tableHeader = GenerateUtils.GetNewBorder($"1.{rowIdx}");
                mainTable.Children.Add(tableHeader);
                Grid.SetRow(tableHeader, rowIdx);
                Grid.SetColumn(tableHeader, 0);

                // The mark cell is an empty bordered cell whose child is a second bordered 13 by
                // 13 square, the box for the V mark described in the legend.
                tableHeader = GenerateUtils.GetNewBorder("");
                var tableCell = GenerateUtils.GetNewBorder("");
                tableCell.Height = m_borderBoxSize;
                tableCell.Width = m_borderBoxSize;
                tableHeader.Child = tableCell;
                mainTable.Children.Add(tableHeader);
                Grid.SetRow(tableHeader, rowIdx);
                Grid.SetColumn(tableHeader, 1);

                // The casts rely on GetNewBorder putting a TextBlock as the border's child.
                // Padding, left alignment and wrapping keep long skill texts inside column 2.
                tableHeader = GenerateUtils.GetNewBorder(GetFailDescription(i));
                ((TextBlock) tableHeader.Child).Margin = new Thickness(5);
                ((TextBlock) tableHeader.Child).TextAlignment = TextAlignment.Left;
                ((TextBlock) tableHeader.Child).TextWrapping = TextWrapping.Wrap;
                mainTable.Children.Add(tableHeader);
                Grid.SetRow(tableHeader, rowIdx);
                Grid.SetColumn(tableHeader, 2);
            }

            return mainTable;
        }

        protected string GetFailDescription(int skillId)
        {
            // The key number is skillId + 1 padded to two digits, so 0 looks up
            // "ManagementSkill_01" and 18 looks up "ManagementSkill_19". The fallback
            // DefaultManagementSkill[skillId] is evaluated before Get runs, so skillId must be a
            // valid index into it even when a translation exists.
            return Language.Instance.Get($"DocumentInitialSkillPracticeCard.ManagementSkill_{skillId + 1:D2}", DefaultManagementSkill[skillId]);
        }
    }
}
