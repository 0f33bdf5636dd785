/*
 * Builds a one-page printed practical-exam sheet for the A and M categories and the A1 and B1
 * subcategories, as named in its default title, and adds it to a fixed document. The constructor
 * builds the layout once into PracticeCard, and AppendToDocument only places that element on a new
 * page. GenerateCardPraktik puts the title, the inherited header table, the error table and the
 * inspector and student footers into fixed rows 0 to 4. The error table lists 17 numbered error
 * descriptions against six blank exercise columns and ends with a pass/fail row.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Common;
using NetExam.DataAccess.DB.Entities;

namespace NetExam.Template
{
    internal class DocumentInitialSkillPracticeCardA : DocumentTemplate, IDocumentGenerator
    {
        /// <summary>
        /// Filled once by the constructor; AppendToDocument passes this same instance on rather
        /// than rebuilding it.
        /// </summary>
        protected FrameworkElement PracticeCard;

        public DocumentInitialSkillPracticeCardA(ExamArchive examArchive)
        {
            // examArchive is only read here, while the card is being built.
            PracticeCard = GenerateCardPraktik(examArchive);
        }

        public override void AppendToDocument(FixedDocument doc)
        {
            GenerateUtils.NewPage(doc, PracticeCard);
        }

        protected FrameworkElement GenerateCardPraktik(ExamArchive examArchive)
        {
            var wrapPanelMain = new Grid() {Width = 730};

            // 18 auto-height rows are prepared, but only rows 0 to 4 get content; an auto row with
            // no children takes no height.
            while (wrapPanelMain.RowDefinitions.Count <= 17)
                wrapPanelMain.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Auto});
            while (wrapPanelMain.ColumnDefinitions.Count < 2)
                wrapPanelMain.ColumnDefinitions.Add(new ColumnDefinition());

            // The two title lines are fetched separately and joined with a newline; the second
            // argument of each Get is the default text.
            var reportTitle = Language.Instance.Get("DocumentInitialSkillPracticeCard.ReportTitleSecondBaseLine1", "ПРОВЕДЕНИЯ ПРАКТИЧЕСКОГО ЭКЗАМЕНА НА ПРАВО УПРАВЛЕНИЯ ТРАНСПОРТНЫМИ") +
                              "\n" + Language.Instance.Get("DocumentInitialSkillPracticeCard.ReportTitleSecondBaseLine2", "СРЕДСТВАМИ КАТЕГОРИЙ \"А\" И \"М\" И ПОДКАТЕГОРИЙ \"А1\" И \"В1\"");

            // The two leading newlines add space above the title, and MaxWidth keeps it to 650 of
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
            // Row indices are fixed: 0 title, 1 header, 2 error table, 3 inspector footer, 4
            // student footer.
            Grid.SetRow(headerTable, 1);
            Grid.SetColumnSpan(headerTable, 2);

            var examCardTable1 = GenerateExamCardPractice1Table(examArchive);
            wrapPanelMain.Children.Add(examCardTable1);
            examCardTable1.Margin = new Thickness(0, 5, 0, 5);
            Grid.SetRow(examCardTable1, 2);
            Grid.SetColumnSpan(examCardTable1, 2);

            var footerInspector = GetFooterInspector(examArchive, false);
            footerInspector.Margin = new Thickness(0, 10, 0, 0);
            wrapPanelMain.Children.Add(footerInspector);
            Grid.SetRow(footerInspector, 3);
            Grid.SetColumnSpan(footerInspector, 2);

            // The variable is reused for the student footer, which goes one row below the
            // inspector footer.
            footerInspector = GetFooterStudent(examArchive);
            footerInspector.Margin = new Thickness(0, 10, 0, 0);
            wrapPanelMain.Children.Add(footerInspector);
            Grid.SetRow(footerInspector, 4);
            Grid.SetColumnSpan(footerInspector, 2);

            return wrapPanelMain;
        }

        protected FrameworkElement GenerateExamCardPractice1Table(ExamArchive examArchive)
        {
            var mainTable = new Grid();

            // Rows 0 and 1 hold the two-level caption, rows 2 to 18 the 17 errors and row 19 the
            // result line, which is 20 rows in all.
            while (mainTable.RowDefinitions.Count < 20)
                mainTable.RowDefinitions.Add(new RowDefinition() {MinHeight = 25});

            // Column 0 holds the number, column 1 the error text, and columns 2 to 7 one exercise
            // each.
            while (mainTable.ColumnDefinitions.Count < (2 + 6))
                mainTable.ColumnDefinitions.Add(new ColumnDefinition() {MinWidth = 29.1});

            // Widths: number at most 50, text at least 450, and each exercise column at least 41,
            // replacing the 29.1 minimum set above.
            mainTable.ColumnDefinitions[0].MaxWidth = 50;
            mainTable.ColumnDefinitions[1].MinWidth = 450;
            for (var i = 2; i < (2 + 6); i++)
                mainTable.ColumnDefinitions[i].MinWidth = 41;

            var tableHeader = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.SubParamNo", "N п/п"));
            mainTable.Children.Add(tableHeader);
            // Spanning rows 0 and 1 aligns this caption with the two-row exercise caption beside
            // it.
            Grid.SetRowSpan(tableHeader, 2);

            tableHeader = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.FailListTableCaptionLine1", "Перечень ошибок") + "\n" + Language.Instance.Get("DocumentInitialSkillPracticeCard.FailListTableCaptionLine2", "(номера подпунктов Административного регламента)"));
            mainTable.Children.Add(tableHeader);
            Grid.SetRowSpan(tableHeader, 2);
            Grid.SetColumn(tableHeader, 1);

            // добавляем "Номер упражнений"
            tableHeader = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.ExerciseNumCaption", "Номер упражнения"));
            mainTable.Children.Add(tableHeader);
            Grid.SetColumn(tableHeader, 2);
            // The span of 17 is larger than the six columns from column 2 onward. Grid limits a
            // span to the columns that exist, so the caption covers columns 2 to 7.
            Grid.SetColumnSpan(tableHeader, 2 + 15);
            // Row 1 gets one empty bordered cell under the caption for each exercise column.
            for (var i = 0; i < 6; i++)
            {
                tableHeader = GenerateUtils.GetNewBorder("");
                mainTable.Children.Add(tableHeader);
                Grid.SetRow(tableHeader, 1);
                Grid.SetColumn(tableHeader, 2 + i);
            }

            // rowIdx skips the two caption rows, and the printed number is 1-based. For example, i
            // = 0 gives row 2 labelled "1", and i = 16 gives row 18 labelled "17".
            for (var i = 0; i < 17; i++)
            {
                var rowIdx = 2 + i;
                var numb = i + 1;
                tableHeader = GenerateUtils.GetNewBorder(numb.ToString());
                mainTable.Children.Add(tableHeader);
                Grid.SetRow(tableHeader, rowIdx);
                Grid.SetColumn(tableHeader, 0);

                // The casts rely on GetNewBorder giving the border a TextBlock child. Padding,
                // left alignment and wrapping fit long error texts into column 1.
                tableHeader = GenerateUtils.GetNewBorder(GetFailDescription(i));
                ((TextBlock) tableHeader.Child).Margin = new Thickness(5);
                ((TextBlock) tableHeader.Child).TextAlignment = TextAlignment.Left;
                ((TextBlock) tableHeader.Child).TextWrapping = TextWrapping.Wrap;
                mainTable.Children.Add(tableHeader);
                Grid.SetRow(tableHeader, rowIdx);
                Grid.SetColumn(tableHeader, 1);

                // Six empty mark cells per error row, matching the six exercise columns.
                for (var j = 0; j < 6; j++)
                {
                    tableHeader = GenerateUtils.GetNewBorder("");
                    mainTable.Children.Add(tableHeader);
                    Grid.SetRow(tableHeader, rowIdx);
                    Grid.SetColumn(tableHeader, 2 + j);
                }
            }

            // Row 19 is the first row after the table body: 2 caption rows + 17 error rows.
            var filledRows = 19;

            // The result caption spans columns 0 and 1 and is padded and left aligned like the
            // error texts.
            tableHeader = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.ExamResult", "Результат экзамена"));
            ((TextBlock) tableHeader.Child).Margin = new Thickness(5);
            ((TextBlock) tableHeader.Child).TextAlignment = TextAlignment.Left;
            mainTable.Children.Add(tableHeader);
            Grid.SetRow(tableHeader, filledRows);
            Grid.SetColumnSpan(tableHeader, 2);

            // "СДАН" covers columns 2 to 4 and "НЕ СДАН" covers columns 5 to 7, splitting the six
            // exercise columns into two halves of three.
            tableHeader = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.PassExam", "СДАН"));
            mainTable.Children.Add(tableHeader);
            Grid.SetRow(tableHeader, filledRows);
            Grid.SetColumn(tableHeader, 2);
            Grid.SetColumnSpan(tableHeader, 3);

            tableHeader = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.NoPassExam", "НЕ СДАН"));
            mainTable.Children.Add(tableHeader);
            Grid.SetRow(tableHeader, filledRows);
            Grid.SetColumn(tableHeader, 5);
            Grid.SetColumnSpan(tableHeader, 3);
            return mainTable;
        }

        protected string GetFailDescription(int failId)
        {
            // The key number is failId + 1 padded to two digits, so 0 looks up
            // "FailDescription_01" and 16 looks up "FailDescription_17".
            // DefaultFailDescriptionA[failId] is evaluated before Get, so failId must be a valid
            // index into it.
            return Language.Instance.Get($"DocumentInitialSkillPracticeCard.FailDescription_{failId + 1:D2}", DefaultFailDescriptionA[failId]);
        }
    }
}
