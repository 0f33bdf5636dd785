/*
 * Builds one printable page: a caption block, a heading, and a control table of driving errors
 * grouped by severity, each row with its penalty points and PDD items. The page is built once in
 * the constructor, and AppendToDocument passes that same element to GenerateUtils.new_page.
 * GetNewCopyGridControlTable builds the table as text. For each row index it fills a Resources
 * template through new_row, then inserts the joined rows into the CardPractikControl XAML. It
 * swaps in localized headings and parses the result into a Grid.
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
    /// Needs no exam data, so it has a parameterless constructor and can build its whole page
    /// before any document exists.
    /// </summary>
    class PracticeControlTableCard_Old : IDocumentGenerator
    {
        /// <summary>
        /// Assigned once in the constructor; every AppendToDocument call hands this same element to
        /// new_page.
        /// </summary>
        private FrameworkElement pageElement;

        public PracticeControlTableCard_Old()
        {
            pageElement = GenerateControlCardPraktik();
        }

        public void AppendToDocument(FixedDocument doc)
        {
            GenerateUtils.new_page(doc, pageElement);
        }

        protected FrameworkElement GenerateControlCardPraktik()
        {
            // The loop stops when Count reaches 13, so the grid gets 13 auto-height rows and two
            // equal columns, but only rows 0 to 2 receive content.
            var grid = new Grid { Width = 730, Margin = new Thickness(0, 15, 0, 0) };
            while (grid.RowDefinitions.Count <= 12)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            while (grid.ColumnDefinitions.Count < 2)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            // Goes in row 0, column 1, so the two-line caption sits in the right half, left
            // aligned and indented 60 from that column's edge.
            var textBlock =
                GenerateUtils.GetTextBlock(
                    Language.Instance.Get("PrintForm.ReportTitleControlAffixFirst", "Приложение") + "\n" +
                    Language.Instance.Get("PrintForm.ReportTitleControlAffixSecond", "к Методике проведения экзамена по управлению транспортным средством в условиях дорожного движения"));
            textBlock.FontSize = 14;
            textBlock.Margin = new Thickness(60, 0, 0, 10);
            textBlock.TextAlignment = TextAlignment.Left;
            grid.Children.Add(textBlock);
            Grid.SetColumn(textBlock, 1);
            // Spans both columns in row 1; the leading "\n" leaves an empty line between the
            // caption and the table heading.
            textBlock =
                GenerateUtils.GetTextBlock("\n" +
                    Language.Instance.Get("PrintForm.ReportTableChecklist", "Контрольная таблица") + "\n" +
                    Language.Instance.Get("PrintForm.ReportTableChecklistAdd", "с перечнем ошибок, пунктов ПДД и штрафных баллов за ошибку"));
            textBlock.Margin = new Thickness(0, 0, 0, 10);
            textBlock.FontSize = 14;
            grid.Children.Add(textBlock);
            Grid.SetRow(textBlock, 1);
            Grid.SetColumnSpan(textBlock, 2);

            // Indexes 0 through 34 cover the three group headings and every error line; indexes 35
            // and 36 (total and result) fall outside the range, so no footer rows are emitted
            // here.
            Grid gridTable = GetNewCopyGridControlTable(0, 34);
            grid.Children.Add(gridTable);
            gridTable.Margin = new Thickness(0, 0, 0, 10);
            Grid.SetRow(gridTable, 2);
            Grid.SetColumnSpan(gridTable, 2);
            return grid;
        }

        /// <summary>
        /// Concatenates one XAML fragment per index from..to into marks, then substitutes it for
        /// the %***% marker. Fragments are built in index order and new_row writes each index into
        /// the %y% placeholder, so row placement follows the index rather than the append order.
        /// </summary>
        protected Grid GetNewCopyGridControlTable(int from, int to)
        {
            var template_marks_row = Resources.CardPractik_control_template_marks_row;
            var template_separator = Resources.CardPractik_control_template_separator;
            var template_footer = Resources.CardPractik_control_template_footer;
            var marks = new StringBuilder();
            // Carries the penalty value shown in the score column; only the three group-heading
            // indexes change it, so every error line inherits the value of the heading above it.
            int mistakeScale = 0;
            for (int i = from; i <= to; ++i)
            {
                // The assignment inside the argument runs before the call, so the heading row
                // already shows its new value. Trace: i=0 sets 5 and rows 1–15 print 5; i=16 sets
                // 3 and rows 17–22 print 3; i=23 sets 1 and rows 24–34 print 1.
                if (i == 0)
                    new_row(marks, template_separator, i, mistakeScale = 5, pddItem: true);
                else if (i < 16)
                    new_row(marks, template_marks_row, i, mistakeScale, pddItem: true);
                else if (i == 16)
                    new_row(marks, template_separator, i, mistakeScale = 3, pddItem: true);
                else if (i < 23)
                    new_row(marks, template_marks_row, i, mistakeScale, pddItem: true);
                else if (i == 23)
                    new_row(marks, template_separator, i, mistakeScale = 1, pddItem: true);
                else if (i <= 34)
                    new_row(marks, template_marks_row, i, mistakeScale, pddItem: true);
                else
                    new_row(marks, template_footer, i, mistakeScale, pddItem: true);
            }

            // The `as` cast yields null rather than throwing if the parsed root element is not a
            // Grid; callers use the result directly.
            return
                XamlReader.Parse(Resources.CardPractikControl.Replace("%***%", marks.ToString())
                    .Replace("%CardPraktik.CommonErrors%",
                        Language.Instance.Get("CardPraktik.CommonErrors", "Типичные ошибки"))
                    .Replace("%CardPraktik.PDDItems%",
                        Language.Instance.Get("CardPraktik.PDDItems", "Соответствующие пункты ПДД"))
                    .Replace("%CardPraktik.Scale%",
                        Language.Instance.Get("CardPraktik.Scale", "Шкала штрафных баллов за ошибку"))) as Grid;
        }

        /// <summary>
        /// Looks up index row in two parallel 37-entry arrays, titles and PDDItems, so row must be
        /// 0 to 36 or the indexing throws. Each text passes through Language.Instance.Get with a
        /// per-row key, with the array entry as the second argument. The filled template is
        /// appended to s.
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
            // Null becomes an empty score cell; a value such as 5 is printed as "5".
            string txt = mistakeScale.HasValue ? mistakeScale.ToString() : "";
            //row+2 - это чтобы перейти к начальному номеру строки, нумерация в нашей сетке строк и столбцов начинается с 2, а не с нуля.
            string markerTitle = Language.Instance.Get(string.Format("CardPraktik.{0:D2}", row), titles[row]);
            // The key is zero-padded to two digits: row 7 gives "CardPraktikPDDItem.07", and the
            // matching title key is "CardPraktik.07".
            string markerPDDItem = Language.Instance.Get(string.Format("CardPraktikPDDItem.{0:D2}", row), PDDItems[row]);
            // Four placeholders are replaced in order. For row 17 with scale 3, %y% becomes "19",
            // %text_col0% the 2.1 title, %text_col1% "3", and %text_col2% "12.1, 12.2, 12.4, 12.7,
            // 12.8".
            s.Append(template.Replace("%y%", (row + 2).ToString(CultureInfo.InvariantCulture)).Replace("%text_col0%", markerTitle).Replace("%text_col1%", txt).Replace("%text_col2%", markerPDDItem));
        }
    }
}
