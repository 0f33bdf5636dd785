/*
 * Builds a one-page examination sheet for the practical self-propelled machine exam from a single
 * archive entry. The constructor resolves the exam settings manager through Catel's service
 * locator before building the card, because GenerateCard reads the category name from those
 * settings. The finished grid is cached in PracticeCard, and AppendToDocument adds it to a fixed
 * document as a new page. The grid holds a bold title and the candidate's last, first and middle
 * names. Below them come one or five category blocks laid out by AddCategory, depending on the
 * configured category name.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Catel.IoC;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Settings;

namespace Dorleria.NetExam.Templates
{
    class DocumentPracticleSelfMovingMashines : IDocumentGenerator
    {
        protected FrameworkElement PracticeCard;
        protected ExamArchiveEntry ExamArchive;
        private readonly IExamSettingsManager _examSettingsManager;

        public DocumentPracticleSelfMovingMashines(ExamArchiveEntry examArchive)
        {
            // This must be assigned before GenerateCard runs two lines below, since the card reads
            // settings through it.
            _examSettingsManager = ServiceLocator.Default.ResolveType<IExamSettingsManager>();
            ExamArchive = examArchive;
            // The card is built once here; AppendToDocument reuses this grid and does not rebuild
            // it.
            PracticeCard = GenerateCard();
        }

        public void AppendToDocument(FixedDocument doc)
        {
            GenerateUtils.new_page(doc, PracticeCard);
        }

        public FrameworkElement GenerateCard()
        {
            Grid MainGrid = new Grid() { Width = 830 };
            // The loop runs while the count is at most 21, which leaves 22 rows (0–21); the
            // five-category layout ends at row 18.
            while (MainGrid.RowDefinitions.Count <= 21)
            {
                MainGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto, MinHeight = 30});
            }
            // Five columns are created, but content uses only columns 0–3.
            while (MainGrid.ColumnDefinitions.Count < 5)
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition());

            string endTitle = Common.Language.Instance.Get("", "ПРАКТИЧЕСКОГО ЭКЗАМЕНА ПО УПРАВЛЕНИЮ САМОХОДНОЙ МАШИНОЙ");
            TextBlock tb = GenerateUtils.GetTextBlock("\n\n" + Common.Language.Instance.Get("", "ЭКЗАМЕНАЦИОННЫЙ ЛИСТ") + "\n" + endTitle);
            tb.FontSize = 14;
            tb.FontWeight = FontWeights.Bold;
            tb.Margin = new Thickness(0, 0, 0, 10);
            // MaxWidth 490 wraps the two-line title inside the 830-unit grid, and the leading
            // newlines push it down from the top edge.
            tb.MaxWidth = 490;
            MainGrid.Children.Add(tb);
            Grid.SetColumnSpan(tb, 4);


            //Фамилия
            var TitlePanel = GenerateUtils.GetPanelTitle_Content(Common.Language.Instance.Get("", "Фамилия:"), ExamArchive.LastName, "");
            ((TextBlock)GenerateUtils.FindChildByName(TitlePanel, "content")).HorizontalAlignment = HorizontalAlignment.Left;
            ((TextBlock)GenerateUtils.FindChildByName(TitlePanel, "content")).TextAlignment = TextAlignment.Left;
            // FindChildByName looks up the panel's element named content, which is cast to
            // TextBlock and left-aligned, in the same way for all three name rows.
            MainGrid.Children.Add(TitlePanel);
            Grid.SetColumn(TitlePanel, 0);
            Grid.SetRow(TitlePanel, 1);
            Grid.SetColumnSpan(TitlePanel, 4);

            //Имя
            TitlePanel = GenerateUtils.GetPanelTitle_Content(Common.Language.Instance.Get("", "Имя:"), ExamArchive.FirstName, "");
            ((TextBlock)GenerateUtils.FindChildByName(TitlePanel, "content")).HorizontalAlignment = HorizontalAlignment.Left;
            ((TextBlock)GenerateUtils.FindChildByName(TitlePanel, "content")).TextAlignment = TextAlignment.Left;
            MainGrid.Children.Add(TitlePanel);
            Grid.SetColumn(TitlePanel, 0);
            Grid.SetRow(TitlePanel, 2);
            Grid.SetColumnSpan(TitlePanel, 4);

            //Отчество
            TitlePanel = GenerateUtils.GetPanelTitle_Content(Common.Language.Instance.Get("", "Отчество:"), ExamArchive.MiddleName, "");
            ((TextBlock)GenerateUtils.FindChildByName(TitlePanel, "content")).HorizontalAlignment = HorizontalAlignment.Left;
            ((TextBlock)GenerateUtils.FindChildByName(TitlePanel, "content")).TextAlignment = TextAlignment.Left;
            MainGrid.Children.Add(TitlePanel);
            Grid.SetColumn(TitlePanel, 0);
            Grid.SetRow(TitlePanel, 3);
            Grid.SetColumnSpan(TitlePanel, 4);

            // A newline text block fills row 4 as a spacer between the names and the first
            // category block.
            tb = GenerateUtils.GetTextBlock("\n");
            MainGrid.Children.Add(tb);
            Grid.SetColumn(tb, 0);
            Grid.SetRow(tb, 4);
            Grid.SetColumnSpan(TitlePanel, 4);

            // The category name comes from the settings tied to this entry's test type id; the
            // comparisons below are exact and case-sensitive.
            string catName = _examSettingsManager.GetSettingsByTestTypeId(ExamArchive.TestType.Id).CategoryName;

            // AI or AIII gives a single block at row 5; any other value, including null, gives
            // blocks B–F three rows apart, at rows 5, 8, 11, 14 and 17.
            if (catName == "AI")
            {
                AddCategory(MainGrid, "AI", 5, isLastCategory: true);
            }
            else if (catName == "AIII")
            {
                AddCategory(MainGrid, "AIII", 5, isLastCategory: true);
            }
            else
            {
                // Each block uses its start row, the next row and a gray separator row, so B
                // occupies rows 5–7 and C starts at 8; F is last, so it has no separator.
                AddCategory(MainGrid, "B", 5);
                AddCategory(MainGrid, "C", 8);
                AddCategory(MainGrid, "D", 11);
                AddCategory(MainGrid, "E", 14);
                AddCategory(MainGrid, "F", 17, isLastCategory: true);
            }

            return MainGrid;
        }

        private void AddCategory(Grid mainGrid, string s, int row, bool isLastCategory = false)
        {
            // The cell first gets the student category text from StudentCategories, where First
            // throws if VehicleCategory has no key; its Child is then replaced by the Дата panel,
            // which is what the cell shows.
            Border bd = GenerateUtils.GetNewBorder(Database.StudentCategories.First(e => e.Key == ExamArchive.VehicleCategory).Value);
            mainGrid.Children.Add(bd);
            Grid.SetColumn(bd, 0);
            Grid.SetRow(bd, row);

            var datePanel = GenerateUtils.GetPanelTitle_Content("Дата", "", "");
            datePanel.VerticalAlignment = VerticalAlignment.Top;
            bd.Child = datePanel;

            // Columns 1–3 of the start row hold the final grade, examiner signature and candidate
            // signature headings, all top-aligned.
            bd = GenerateUtils.GetNewBorder("Итоговая оценка");
            ((FrameworkElement) bd.Child).VerticalAlignment = VerticalAlignment.Top;
            mainGrid.Children.Add(bd);
            Grid.SetColumn(bd, 1);
            Grid.SetRow(bd, row);

            bd = GenerateUtils.GetNewBorder("Подпись Ф.И.О. экзаменатора");
            ((FrameworkElement)bd.Child).VerticalAlignment = VerticalAlignment.Top;
            mainGrid.Children.Add(bd);
            Grid.SetColumn(bd, 2);
            Grid.SetRow(bd, row);

            bd = GenerateUtils.GetNewBorder("Подпись кандидата");
            ((FrameworkElement) bd.Child).VerticalAlignment = VerticalAlignment.Top;
            mainGrid.Children.Add(bd);
            Grid.SetColumn(bd, 3);
            Grid.SetRow(bd, row);

            // The row below the headings labels the block with the letter passed in s and leaves
            // three empty bordered cells beside it.
            bd = GenerateUtils.GetNewBorder(string.Format("Категория «{0}»", s));
            ((FrameworkElement) bd.Child).Margin = new Thickness(4, 0, 0, 0);
            ((FrameworkElement) bd.Child).VerticalAlignment = VerticalAlignment.Top;
            ((FrameworkElement) bd.Child).HorizontalAlignment = HorizontalAlignment.Left;
            mainGrid.Children.Add(bd);
            Grid.SetColumn(bd, 0);
            Grid.SetRow(bd, row + 1);

            bd = GenerateUtils.GetNewBorder("");
            mainGrid.Children.Add(bd);
            Grid.SetColumn(bd, 1);
            Grid.SetRow(bd, row + 1);

            bd = GenerateUtils.GetNewBorder("");
            mainGrid.Children.Add(bd);
            Grid.SetColumn(bd, 2);
            Grid.SetRow(bd, row + 1);

            bd = GenerateUtils.GetNewBorder("");
            mainGrid.Children.Add(bd);
            Grid.SetColumn(bd, 3);
            Grid.SetRow(bd, row + 1);

            // The last block returns here, so no gray separator follows it.
            if (isLastCategory)
                return;

            // A Gainsboro-filled row across columns 0–3 separates this block from the next.
            for (int i = 0; i < 4; i++)
            {
                bd = GenerateUtils.GetNewBorder("");
                bd.Background = new SolidColorBrush(Colors.Gainsboro);
                mainGrid.Children.Add(bd);
                Grid.SetColumn(bd, i);
                Grid.SetRow(bd, row + 2);
            }
        }
    }
}
