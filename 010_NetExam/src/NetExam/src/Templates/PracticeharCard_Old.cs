/*
 * Produces two exam sheets for one ExamArchiveEntry and adds them to a FixedDocument. Each sheet
 * has a header with the candidate's name, birthday and vehicle category, and blank fields for the
 * examiner. Sheet 1 carries an exercise grid; sheet 2 carries a checklist table split across two
 * pages. GenerateCardPraktik returns the sheet-1 grid for the caller to add. For sheet 2 it calls
 * GenerateUtils.new_page itself twice, once per half of the table. The checklist rows come from
 * Resources XAML templates filled by new_row and parsed with XamlReader.
 */
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using Dorleria.NetExam.Properties;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.DB.Entities;
using System.Linq;


namespace Dorleria.NetExam.Templates
{
    /// <summary>
    /// The category service is resolved from the Catel service locator at construction, so a
    /// registration for IStudentCategoryService must exist before an instance is created.
    /// </summary>
    class PracticeCard_Old : IDocumentGenerator
    {
        /// <summary>
        /// The archived exam whose personal data and vehicle category fill the header fields.
        /// </summary>
        private ExamArchiveEntry m_examArchive;
        /// <summary>
        /// Maps category keys to display text; the header uses it to show VehicleCategory.
        /// </summary>
        private readonly IStudentCategoryService _studentCategory;

        public PracticeCard_Old(ExamArchiveEntry examArchive)
        {
            m_examArchive = examArchive;
            _studentCategory = Catel.IoC.ServiceLocator.Default.ResolveType<IStudentCategoryService>();
        }

        public void AppendToDocument(FixedDocument doc)
        {
            // Order matters: sheet 1's grid is added here, then the page-2 call adds its own two
            // pages during the call and its return value is not used.
            GenerateUtils.new_page(doc, GenerateCardPraktik(doc, m_examArchive, 1));
            GenerateCardPraktik(doc, m_examArchive, 2);
        }

        /// <summary>
        /// page must be 1 or 2. Other values skip both heading branches, so the empty spacer block
        /// would be added to the grid a second time. Rows 0–9 are shared, row 10 holds the page's
        /// table and row 11 its signature panel.
        /// </summary>
        protected FrameworkElement GenerateCardPraktik(FixedDocument fdDocument, ExamArchiveEntry examArchive, int page)
        {
            var grid = new Grid { Width = 730 };

            // Stops at 13 rows: 13 auto-height rows in a 730-wide, two-column grid.
            while (grid.RowDefinitions.Count <= 12)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            while (grid.ColumnDefinitions.Count < 2)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            // Only the second heading line differs between the sheets; the first line is shared.
            var text = page == 1
                ? Language.Instance.Get("PrintForm.ReportTitleSecondBase",
                    "проведения экзамена по первоначальным навыкам управления транспортным средством")
                : Language.Instance.Get("PrintForm.ReportTitleSecondCity",
                    "проведения экзамена по управлению транспортным средством в условиях дорожного движения");
            var textBlock =
                GenerateUtils.GetTextBlock("\n\n" +
                    Language.Instance.Get("PrintForm.ReportTitleFirst", "Экзаменационный лист") + "\n" +
                    text);
            textBlock.FontSize = 14;
            textBlock.FontWeight = FontWeights.Bold;
            textBlock.Margin = new Thickness(0, 0, 0, 10);
            // MaxWidth 490 on a 730 grid forces the two-line heading to wrap inside a narrower
            // block even though it spans both columns.
            textBlock.MaxWidth = 490;
            grid.Children.Add(textBlock);
            Grid.SetColumnSpan(textBlock, 2);

            // Name fields fill rows 1 and 2 in a two-by-two layout: last and first name on row 1,
            // middle name and birthday on row 2.
            DockPanel sp = GenerateUtils.GetPanelTitle_Content(
                Language.Instance.Get("PrintForm.ReportLastName", "Фамилия"),
                examArchive.LastName);
            grid.Children.Add(sp);
            Grid.SetColumn(sp, 0);
            Grid.SetRow(sp, 1);

            sp = GenerateUtils.GetPanelTitle_Content(
                Language.Instance.Get("PrintForm.ReportFirstName", "Имя"),
                examArchive.FirstName);
            grid.Children.Add(sp);
            Grid.SetColumn(sp, 1);
            Grid.SetRow(sp, 1);
            sp = GenerateUtils.GetPanelTitle_Content(
                Language.Instance.Get("PrintForm.ReportMiddleName", "Отчество"),
                examArchive.MiddleName);
            grid.Children.Add(sp);
            Grid.SetColumn(sp, 0);
            Grid.SetRow(sp, 2);
            sp = GenerateUtils.GetPanelTitle_Content(
                Language.Instance.Get("PrintForm.ReportBirthday", "Дата рождения"),
                examArchive.Birthday.ToShortDateString());
            grid.Children.Add(sp);
            Grid.SetColumn(sp, 1);
            Grid.SetRow(sp, 2);
            // Exam date and place get only a title, no value, leaving space to fill in by hand on
            // row 3.
            sp = GenerateUtils.GetPanelTitle_Content(
                Language.Instance.Get("PrintForm.ReportDateExamOfThe", "Дата проведения"));
            grid.Children.Add(sp);
            Grid.SetColumn(sp, 0);
            Grid.SetRow(sp, 3);
            sp = GenerateUtils.GetPanelTitle_Content(
                Language.Instance.Get("PrintForm.ReportPlaceExam", "Место проведения"));
            grid.Children.Add(sp);
            Grid.SetColumn(sp, 1);
            Grid.SetRow(sp, 3);
            // The examiner field has an empty value and a hint line, and spans both columns of row
            // 4.
            sp = GenerateUtils.GetPanelTitle_Content(
                Language.Instance.Get("PrintForm.Inspector", "Экзаменатор"), "",
                Language.Instance.Get("PrintForm.InspectorData",
                    "(должность, подразделение, звание, фамилия, имя, отчество)"));
            grid.Children.Add(sp);
            Grid.SetColumn(sp, 0);
            Grid.SetRow(sp, 4);
            Grid.SetColumnSpan(sp, 2);
            // Stretched across row 5 and aligned to the top so it lines up under the examiner
            // field.
            var panel = GenerateUtils.GetPanelSignature();
            panel.VerticalAlignment = VerticalAlignment.Top;
            panel.HorizontalAlignment = HorizontalAlignment.Stretch;
            grid.Children.Add(panel);
            Grid.SetRow(panel, 5);
            Grid.SetColumnSpan(panel, 2);

            // Holds the route and vehicle fields side by side in row 6, since one grid cell takes
            // a single child.
            var panelDock = new DockPanel { VerticalAlignment = VerticalAlignment.Top };
            // Only the driving-in-traffic sheet asks for a route number; MinWidth 150 keeps room
            // for it before the vehicle field.
            if (page == 2)
            {
                sp = GenerateUtils.GetPanelTitle_Content(
                    Language.Instance.Get("PrintForm.ReportRoute", "Маршрут"), "",
                    Language.Instance.Get("PrintForm.ReportNumber", "(номер)"));
                sp.MinWidth = 150;
                panelDock.Children.Add(sp);
            }

            sp = GenerateUtils.GetPanelTitle_Content(
                Language.Instance.Get("PrintForm.ReportVehicle", "Транспортное средство"), "",
                Language.Instance.Get("PrintForm.ReportVehicleData",
                    "(марка, модель, государственный регистрационный знак)"));
            panelDock.Children.Add(sp);
            grid.Children.Add(panelDock);
            Grid.SetColumn(panelDock, 0);
            Grid.SetRow(panelDock, 6);
            Grid.SetColumnSpan(panelDock, 2);
            // First throws InvalidOperationException when no category key equals
            // examArchive.VehicleCategory, so the archive entry must carry a key the service
            // knows.
            sp = GenerateUtils.GetPanelTitle_Content(
                Language.Instance.Get("PrintForm.ReportCategoryOrSubcategory",
                    "Категория (подкатегория) ТС"),
                _studentCategory.GetStudentCategories().First(e => e.Key == examArchive.VehicleCategory).Value
            );
            grid.Children.Add(sp);
            Grid.SetColumn(sp, 0);
            Grid.SetRow(sp, 7);
            sp = GenerateUtils.GetPanelTitle_Content(
                Language.Instance.Get("PrintForm.ReportTransmissionType", "Тип трансмиссии"));
            grid.Children.Add(sp);
            Grid.SetColumn(sp, 1);
            Grid.SetRow(sp, 7);

            // An empty block in row 8 that only adds vertical space above the table heading.
            textBlock = GenerateUtils.GetTextBlock("");
            textBlock.Margin = new Thickness(0, 0, 0, 10);
            textBlock.FontSize = 14;
            grid.Children.Add(textBlock);
            Grid.SetRow(textBlock, 8);

            // Replaces the textBlock variable; the spacer already added above stays in row 8.
            if (page == 1)
            {
                textBlock =
                    GenerateUtils.GetTextBlock(
                        Language.Instance.Get("PrintForm.ReportTablePractice", "Таблица выполнения упражнений"));
            }
            else if (page == 2)
            {
                textBlock =
                    GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportTableChecklist",
                        "Контрольная таблица"));
            }

            textBlock.Margin = new Thickness(0, 0, 0, 10);
            textBlock.FontSize = 14;
            grid.Children.Add(textBlock);
            Grid.SetRow(textBlock, 9);
            Grid.SetColumnSpan(textBlock, 2);

            // Sheet 1 fits on one page: the exercise grid in row 10 and the signature panel in row
            // 11.
            if (page == 1)
            {
                var gridTable = GenerateExamCardPractice1Table(examArchive);
                grid.Children.Add(gridTable);
                Grid.SetRow(gridTable, 10);
                Grid.SetColumnSpan(gridTable, 2);
                gridTable.Margin = new Thickness(0, 0, 0, 10);
                Grid.SetRow(gridTable, 10);
                Grid.SetColumnSpan(gridTable, 2);
                var signaturePanel = ExamCard_Old.GetBottomSignaturePanel(examArchive, false);
                grid.Children.Add(signaturePanel);
                Grid.SetRow(signaturePanel, 11);
                Grid.SetColumnSpan(signaturePanel, 2);
            }
            else if (page == 2)
            {
                // Indexes 0–15 are group A's heading and its 15 error lines, the part that fits on
                // the first page.
                var gridTable = GetNewCopyGrid2(fdDocument, 0, 15);
                grid.Children.Add(gridTable);
                gridTable.Margin = new Thickness(0, 0, 0, 10);
                Grid.SetRow(gridTable, 10);
                Grid.SetColumnSpan(gridTable, 2);

                // The first page is emitted with everything up to the first half of the table; the
                // grid variable is then reused for the continuation.
                GenerateUtils.new_page(fdDocument, grid);

                //Следующая страница - срчиное продолжение первой. Начинается с 16-строки таблицы.
                grid = new Grid { Width = 730 };
                // The loop leaves 4 rows with a minimum height of 20 each; row 0 stays empty as a
                // top gap, row 1 gets the table and row 2 the signatures.
                while (grid.RowDefinitions.Count <= 3)
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 20 });
                while (grid.ColumnDefinitions.Count < 2)
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                // The continuation grid is passed to new_page before its table and signature panel
                // are added.
                GenerateUtils.new_page(fdDocument, grid);

                // Indexes 16–36 cover groups B and C and the two footer rows, 35 "Итого штрафных
                // баллов" and 36 "Результат", which use the footer template.
                gridTable = GetNewCopyGrid2(fdDocument, 16, 36);
                gridTable.Margin = new Thickness(0, 0, 0, 10);
                grid.Children.Add(gridTable);
                Grid.SetRow(gridTable, 1);
                Grid.SetColumnSpan(gridTable, 2);

                var signaturePanel = ExamCard_Old.GetBottomSignaturePanel(examArchive, false);
                grid.Children.Add(signaturePanel);
                Grid.SetRow(signaturePanel, 2);
                Grid.SetColumnSpan(signaturePanel, 2);
            }

            // For page 2 this is the continuation grid, already placed by new_page above;
            // AppendToDocument discards it.
            return grid;
        }

        /// <summary>
        /// A 3-row by 11-column grid. Column 0 holds the row labels and columns 1–10 are empty
        /// cells for exercise numbers and the examiner's marks. Row 2 has a single result cell
        /// spanning columns 1–10.
        /// </summary>
        protected FrameworkElement GenerateExamCardPractice1Table(ExamArchiveEntry examArchive)
        {
            var grid = new Grid();
            // 3 rows at least 25 high and 11 columns at least 29.1 wide; column 0 is widened to
            // 160 at the end.
            while (grid.RowDefinitions.Count < 3)
                grid.RowDefinitions.Add(new RowDefinition { MinHeight = 25 });
            while (grid.ColumnDefinitions.Count < 11)
                grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 29.1 });
            // j covers rows 0 and 1, i covers columns 1–10; each pass adds two empty borders to
            // the cell (j, i), 20 cells in all.
            for (int j = 0; j < 2; j++)
                for (int i = 1; i <= 10; i++)
                {
                    Border
                        border = GenerateUtils.GetNewBorder("");
                    var border1 = GenerateUtils.GetNewBorder("");
                    grid.Children.Add(border1);
                    Grid.SetRow(border1, j); Grid.SetColumn(border1, i);
                    grid.Children.Add(border);
                    Grid.SetRow(border, j); Grid.SetColumn(border, i);
                }

            // The casts assume GetNewBorder wraps a TextBlock; any other child type makes the cast
            // throw InvalidCastException. This label stays in row 0, column 0.
            var template = GenerateUtils.GetNewBorder(Language.Instance.Get("CardPraktik1.ExerciseNum", "Номера упражнений"));
            ((TextBlock)template.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)template.Child).FontSize = 14;
            ((TextBlock)template.Child).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(template);

            template = GenerateUtils.GetNewBorder(Language.Instance.Get("CardPraktik.Results", "Отметки экзаменатора"));
            ((TextBlock)template.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)template.Child).FontSize = 14;
            ((TextBlock)template.Child).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(template);
            Grid.SetRow(template, 1);

            template = GenerateUtils.GetNewBorder(Language.Instance.Get("PrintForm.ReportResultDoneOrUndone", "Результат  (сдал /не сдал)"));
            ((TextBlock)template.Child).Margin = new Thickness(5, 5, 5, 5);
            ((TextBlock)template.Child).FontSize = 12;
            ((TextBlock)template.Child).HorizontalAlignment = HorizontalAlignment.Left;
            grid.Children.Add(template);
            Grid.SetRow(template, 2);

            // One empty border spanning columns 1–10 of row 2, so the result is written once
            // rather than per exercise.
            template = GenerateUtils.GetNewBorder("");
            grid.Children.Add(template);
            Grid.SetRow(template, 2); Grid.SetColumn(template, 1); Grid.SetColumnSpan(template, 10);

            // Fixed width 160 for the label column so the wrapped labels keep the same width as
            // the star-sized exercise columns.
            grid.ColumnDefinitions[0].Width = new GridLength(160);

            return grid;
        }

        /// <summary>
        /// Same row-building loop as the checklist on the control card, but every row passes null
        /// as the scale, so the score column of the CardPractik2 templates stays empty. Separators
        /// fall at 0, 16 and 23, error lines between them, and any index above 34 uses the footer
        /// template.
        /// </summary>
        protected Grid GetNewCopyGrid2(FixedDocument fdDocument, int from, int to)
        {
            string template_marks_row = Resources.CardPractik2_template_marks_row;
            string template_separator = Resources.CardPractik2_template_separator;
            string template_footer = Resources.CardPractik2_template_footer;
            var marks = new StringBuilder();
            // Trace for from=16, to=36: 16 is a separator, 17–22 mark rows, 23 a separator, 24–34
            // mark rows, 35 and 36 footers, giving 21 fragments in total.
            for (int i = from; i <= to; ++i)
            {
                if (i == 0)
                    new_row(marks, template_separator, i, null, false);
                else if (i < 16)
                    new_row(marks, template_marks_row, i, null, false);
                else if (i == 16)
                    new_row(marks, template_separator, i, null, false);
                else if (i < 23)
                    new_row(marks, template_marks_row, i, null, false);
                else if (i == 23)
                    new_row(marks, template_separator, i, null, false);
                else if (i <= 34)
                    new_row(marks, template_marks_row, i, null, false);
                else
                    new_row(marks, template_footer, i, null, false);
            }

            // Only the common-errors and results headings are substituted here; the `as` cast
            // returns null if the parsed root is not a Grid.
            return
                XamlReader.Parse(Resources.CardPractik2.Replace("%***%", marks.ToString()).Replace("%CardPraktik.CommonErrors%",
                    Language.Instance.Get("CardPraktik.CommonErrors", "Типичные ошибки")).Replace("%CardPraktik.Results%",
                    Language.Instance.Get("CardPraktik.Results", "Отметки экзаменатора"))) as Grid;
        }

        /// <summary>
        /// Indexes two parallel 37-entry arrays, so row must be 0 to 36. Titles and PDD items go
        /// through Language.Instance.Get with keys built from the zero-padded row. The filled
        /// template is appended to s.
        /// </summary>
        protected void new_row(StringBuilder s, string template, int row, int? mistakeScale, bool pddItem)
        {
            string[] titles = {
                                  "А. Грубые",
                                  "1.1. Не уступил дорогу (создал помеху) ТС, имеющим преимущество",
                                  "1.2. Не уступил дорогу (создал помеху) пешеходам, имеющим преимущество",
                                  "1.3. Выехал на полосу встречного движения (кроме разрешенных случаев) или на трамвайные пути встречного направления",
                                  "1.4. Проехал на запрещающий сигнал светофора или регулировщика",
                                  "1.5. Не выполнил требования знаков приоритета, запрещающих и предписывающих знаков, дорожной разметки 1.1, 1.3, а также знаков особых предписаний.",
                                  "1.6. Пересек стоп-линию (разметка 1.12) при остановке при наличии знака 2.5 или запрещающем сигнале светофора (регулировщика)",
                                  "1.7. Нарушил правила выполнения обгона",
                                  "1.8. Нарушил правила выполнения поворота",
                                  "1.9. Нарушил правила выполнения разворота",
                                  "1.10. Нарушил правила движения задним ходом",
                                  "1.11. Нарушил правила проезда железнодорожных переездов",
                                  "1.12. Превысил установленную скорость движения",
                                  "1.13. Не принял возможных мер к снижению скорости вплоть до остановки Т.С. при возникновении опасности для движения",
                                  "1.14. Действие или бездействие кандидата в водители, вызвавшее необходимость вмешательства в процесс управления экзаменационным Т.С. с целью предотвращения ДТП",
                                  "1.15. Не выполнил (проигнорировал) задание экзаменатора",
                                  "Б. Средние",
                                  "2.1. Нарушил правила остановки",
                                  "2.2. Не подал сигнал световым указателем поворота перед началом движения, перестроением, поворотом (разворотом) или остановкой",
                                  "2.3. Не выполнил требования знаков особых предписаний и информационно-указательных знаков, дорожной разметки (кроме разметки 1.1, 1.3, 1.12)",
                                  "2.4. Не использовал в установленных случаях аварийную световую сигнализацию или знак аварийной остановки",
                                  "2.5. Выехал на перекресток при образовавшемся заторе, создав помеху движению ТС в поперечном направлении",
                                  "2.6. Не пристегнул ремень безопасности, либо перевозил пассажиров, не пристегнутых ремнями",
                                  "В. Мелкие",
                                  "3.1. Несвоевременно подал сигнал поворота",
                                  "3.2. Нарушил правила расположения Т.С. на проезжей части",
                                  "3.3. Выбрал скорость движения без учета дорожных и метеорологических условий",
                                  "3.4. Двигался без необходимости со слишком малой скоростью, создавая помехи другим ТС",
                                  "3.5. Резко затормозил при отсутствии необходимости предотвращения ДТП",
                                  "3.6. Нарушил правила пользования внешними световыми приборами и звуковыми сигналами",
                                  "3.7. Допустил иные нарушения ПДД",
                                  "3.8. Неправильно оценивал дорожную обстановку",
                                  "3.9. Не пользовался зеркалами заднего вида",
                                  "3.10. Неуверенно пользовался органами управления Т.С., не обеспечивал плавность движения",
                                  "3.11. При начале движения заглох двигатель",
                                  "Итого штрафных баллов",
                                  "Результат  (сдал /не сдал)"
                              };
            string[] PDDItems =  {
                                    "",
                                    "3.2, 8.1, 8.3 - 8.5, 8.8, 8.9, 8.12, 11.7, 13.4 - 13.6, 13.8, 13.9, 13.11, 13.12, 15.1, 18.1, 18.3",
                                    "8.3, 13.1, 13.8, 14.1, 14.3, 14.5, 14.6",
                                    "8.6, 9.2, 9.3, 9.6, 9.8",
                                    "6.2 - 6.4, 6.7, 6.9, 6.10",
                                    "Приложения 1, 2",
                                    "6.13, Приложение 2",
                                    "11.1 - 11.4",
                                    "8.5 - 8.7",
                                    "8.8, 8.11",
                                    "8.12",
                                    "15.1 - 15.4, 12.4",
                                    "10.1 - 10.4",
                                    "10.1",
                                    "—",
                                    "—",
                                    "",
                                    "12.1, 12.2, 12.4, 12.7, 12.8",
                                    "8.1",
                                    "Приложения 1, 2",
                                    "7.1, 7.2",
                                    "13.2",
                                    "2.1.2",
                                    "",
                                    "8.2",
                                    "9.3, 9.4, 9.7 - 9.10",
                                    "10.1",
                                    "10.5",
                                    "10.5",
                                    "19.1 - 19.5, 19.8, 19.10",
                                    "—",
                                    "—",
                                    "—",
                                    "—",
                                    "—",
                                    "",
                                    ""
                                };
            // Every call from GetNewCopyGrid2 passes null, so txt is always "" and the score
            // placeholder is cleared.
            string txt = mistakeScale.HasValue ? mistakeScale.ToString() : "";
            //row+2 - это чтобы перейти к начальному номеру строки, нумерация в нашей сетке строк и столбцов начинается с 2, а не с нуля.
            string markerTitle = Language.Instance.Get(string.Format("CardPraktik.{0:D2}", row), titles[row]);
            // Row 29 gives the key "CardPraktikPDDItem.29", with "19.1 - 19.5, 19.8, 19.10" as the
            // array text.
            string markerPDDItem = Language.Instance.Get(string.Format("CardPraktikPDDItem.{0:D2}", row), PDDItems[row]);
            // Trace for row 35 with the footer template: %y% becomes "37", %text_col0% "Итого
            // штрафных баллов", and %text_col1% and %text_col2% are both empty.
            s.Append(template.Replace("%y%", (row + 2).ToString(CultureInfo.InvariantCulture)).Replace("%text_col0%", markerTitle).Replace("%text_col1%", txt).Replace("%text_col2%", markerPDDItem));
        }
    }
}
