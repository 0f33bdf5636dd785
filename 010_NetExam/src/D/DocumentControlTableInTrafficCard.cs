/*
 * Builds a two-page printable control table for the driving exam and hands the pages to a
 * FixedDocument. The constructor fills mPages through GenerateControlCardPraktik, and
 * AppendToDocument only reads that list, so every page exists before any append. Each table comes
 * from a XAML row template, filled in once per entry of DefaultFailDescriptionBcde. The filled
 * rows are then inserted into a larger XAML resource and parsed into a Grid. Page one holds the
 * header, the title and entries 0 to 25; page two holds entries 26 to 36.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Common;
using Dorleria.Toolkit.Extensions;
using NetExam.DataAccess.DB;
using NetExam.DataAccess.DB.Entities;
using NetExam.DataAccess.DB.OldEntities;
using NetExam.DataAccess.DB.OldResult;
using NetExam.DB;
using NetExam.Extensions;
using NetExam.Properties;

namespace NetExam.Template
{
    internal class DocumentControlTableInTrafficCard : DocumentTemplate, IDocumentGenerator
    {
        public DocumentControlTableInTrafficCard()
        {
            // The list must exist before generation runs, because GenerateControlCardPraktik adds
            // pages to it.
            mPages = new List<FrameworkElement>();
            GenerateControlCardPraktik();
        }

        private List<FrameworkElement> mPages;

        public override void AppendToDocument(System.Windows.Documents.FixedDocument doc)
        {
            foreach (var page in mPages)
            {
                // Pages are appended in the order they were added, so the first table half always
                // comes first.
                GenerateUtils.NewPage(doc, page);
            }
        }

        protected void GenerateControlCardPraktik()
        {
            var result = new Grid
            {
                Width = 730,
                Margin = new Thickness(0, 15, 0, 0)
            };
            // Adds rows until there are 13 (indices 0 to 12), though only rows 0 to 2 receive
            // content.
            while (result.RowDefinitions.Count <= 12)
                result.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            while (result.ColumnDefinitions.Count < 2)
                result.ColumnDefinitions.Add(new ColumnDefinition());

            var generateTextBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportTitleControlAffixFirst", "Приложение") + "\n" + Language.Instance.Get("PrintForm.ReportTitleControlAffixSecond", "к Методике проведения экзамена по управлению транспортным средством в условиях дорожного движения"));
            generateTextBlock.FontSize = 14;
            generateTextBlock.Margin = new Thickness(60, 0, 0, 10);
            generateTextBlock.TextAlignment = TextAlignment.Left;
            result.Children.Add(generateTextBlock);
            // Row 0, column 1 places the header in the right half of the 730-wide grid.
            Grid.SetColumn(generateTextBlock, 1);

            generateTextBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportTableChecklist", "Контрольная таблица"));
            generateTextBlock.Margin = new Thickness(0, 10, 0, 10);
            generateTextBlock.FontSize = 14;
            result.Children.Add(generateTextBlock);
            Grid.SetRow(generateTextBlock, 1);
            Grid.SetColumnSpan(generateTextBlock, 2);

            // Indices 0 to 25 inclusive give 26 table rows, shown as numbers 1 to 26.
            var generateGrid = GetNewCopyGridControlTable(0, 25);
            result.Children.Add(generateGrid);
            generateGrid.Margin = new Thickness(0, 0, 0, 10);
            Grid.SetRow(generateGrid, 2);
            Grid.SetColumnSpan(generateGrid, 2);
            mPages.Add(result);

            result = new Grid { Width = 730 };
            // Adds four auto rows with a minimum height of 20; the table goes in row 1, so row 0
            // acts as top spacing.
            while (result.RowDefinitions.Count <= 3)
                result.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 20 });
            while (result.ColumnDefinitions.Count < 2)
                result.ColumnDefinitions.Add(new ColumnDefinition());

            // Indices 26 to 36 give 11 more rows numbered 27 to 37, so DefaultFailDescriptionBcde
            // must hold at least 37 entries.
            generateGrid = GetNewCopyGridControlTable(26, 36);
            generateGrid.Margin = new Thickness(0, 0, 0, 10);
            result.Children.Add(generateGrid);
            Grid.SetRow(generateGrid, 1);
            Grid.SetColumnSpan(generateGrid, 2);
            mPages.Add(result);
        }

        protected Grid GetNewCopyGridControlTable(int from, int to)
        {
            string my_row = NetExam.Properties.Resources.CardPractik_control_template_marks_row; // row template with %y%
            var s = new StringBuilder();
            // Both bounds are inclusive, so each call makes to minus from plus one rows.
            for (int i = from; i <= to; i++)
            {
                new_row(s, my_row, i);
            }

            // The cast uses as, so a parsed root that is not a Grid yields null, and setting
            // Margin on it afterwards throws.
            return XamlReader.Parse(NetExam.Properties.Resources.CardPractikControl
                .Replace("%CardPraktik.CommonErrors%", Language.Instance.Get("CardPraktik.CommonErrorsNew", "Ошибки и нарушения, допущенные в процессе экзамена"))
                .Replace("%CardPraktik.PDDItems%", Language.Instance.Get("CardPraktik.PDDItemsNew", "Структурные единицы ПДД,\n Административного регламента"))
                .Replace("%***%", s.ToString())) as Grid;
        }

        /// <summary> Добавление новой строки </summary>
        protected void new_row(StringBuilder s, string template, int row)
        {
            // The displayed number is row plus one, so index 0 prints as 1. The invariant culture
            // keeps the digits the same in every locale.
            s.Append(template
                .Replace("%y%", (row + 1).ToString(CultureInfo.InvariantCulture))
                .Replace("%text_col0%", DefaultFailDescriptionBcde[row].number)
                .Replace("%text_col1%", DefaultFailDescriptionBcde[row].failDescription)
                .Replace("%text_col2%", DefaultFailDescriptionBcde[row].regulations));
        }
    }
}
