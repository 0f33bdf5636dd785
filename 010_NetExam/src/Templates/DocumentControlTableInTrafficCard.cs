/*
 * Builds a two-page control table as WPF grids while the object is constructed and adds them to a
 * FixedDocument in order on AppendToDocument. Each page's table is made by filling a XAML row
 * template with the number, description and regulations of each defaultFailDescriptionBCDE entry
 * in a range, inserting the rows and localized column captions into a container resource, and
 * parsing the result.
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
  class DocumentControlTableInTrafficCard : DocumentTemplate
  {
    /// <summary>
    /// Pages in print order; filled once in the constructor.
    /// </summary>
    private List<FrameworkElement> mPages;

    public DocumentControlTableInTrafficCard():base()
    {
        mPages = new List<FrameworkElement>();
        GenerateControlCardPraktik();
    }

    public override void AppendToDocument(FixedDocument doc)
    {
      foreach (var page in mPages)
      {
        GenerateUtils.new_page(doc, page);
      }
    }

    /// <summary>
    /// The first page puts the appendix heading in row 0 and the table caption in row 1, then
    /// entries 0 to 25 in row 2. The second page shows entries 26 to 36 in row 1 below an empty
    /// 20-unit row 0.
    /// </summary>
    protected void GenerateControlCardPraktik()
    {
        Grid grid = new Grid
        {
            Width = 730,
            Margin = new Thickness(0, 15, 0, 0),
        };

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
            Language.Instance.Get("PrintForm.ReportTitleControlAffixFirst", "Приложение")
            + "\n"
            + Language.Instance.Get("PrintForm.ReportTitleControlAffixSecond", "к Методике проведения экзамена по управлению транспортным средством в условиях дорожного движения"));

        textBlock.FontSize = 14;
        // The 60-unit left margin and left alignment indent the heading inside column 1, the right
        // half of the page.
        textBlock.Margin = new Thickness(60, 0, 0, 10);
        textBlock.TextAlignment = TextAlignment.Left;
        grid.Children.Add(textBlock);
        Grid.SetColumn(textBlock, 1);


        textBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportTableChecklist", "Контрольная таблица"));
        textBlock.Margin = new Thickness(0, 10, 0, 10);
        textBlock.FontSize = 14;
        grid.Children.Add(textBlock);
        Grid.SetRow(textBlock, 1);
        Grid.SetColumnSpan(textBlock, 2);


        Grid controlTable = GetNewCopyGridControlTable(0, 25);

        grid.Children.Add(controlTable);
        controlTable.Margin = new Thickness(0, 0, 0, 10);

        Grid.SetRow(controlTable, 2);
        Grid.SetColumnSpan(controlTable, 2);

        mPages.Add(grid);
        // Page 2
        grid = new Grid
        {
            Width = 730,
        };

        while (grid.RowDefinitions.Count <= 3)
        {
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto,
                MinHeight = 20
            });
        }

        while (grid.ColumnDefinitions.Count < 2)
            grid.ColumnDefinitions.Add(new ColumnDefinition());

        // The upper bound is fixed, so the table must have at least 37 entries; with fewer,
        // indexing the table throws IndexOutOfRangeException.
        controlTable = GetNewCopyGridControlTable(26, 36);
        controlTable.Margin = new Thickness(0, 0, 0, 10);
        grid.Children.Add(controlTable);

        Grid.SetRow(controlTable, 1);
        Grid.SetColumnSpan(controlTable, 2);

        mPages.Add(grid);
    }

    /// <summary>
    /// Both bounds are inclusive, so (0, 25) yields 26 rows and (26, 36) yields 11. The caption
    /// placeholders are replaced before the rows are inserted, and the as cast returns null if the
    /// parsed root is not a Grid.
    /// </summary>
    protected Grid GetNewCopyGridControlTable(int from, int to)
    {
        string template = Dorleria.NetExam.Properties.Resources.CardPractik_control_template_marks_row;

        StringBuilder sb = new StringBuilder();

        for (int row = from; row <= to; row++)
        {
            new_row(sb, template, row);
        }

        return XamlReader.Parse(
            Dorleria.NetExam.Properties.Resources.CardPractikControl
            .Replace("%CardPraktik.CommonErrors%",
            Dorleria.NetExam.Common.Language.Instance.Get("CardPraktik.CommonErrorsNew", "Ошибки и нарушения, допущенные в процессе экзамена"))
            .Replace("%CardPraktik.PDDItems%",
            Dorleria.NetExam.Common.Language.Instance.Get("CardPraktik.PDDItemsNew", "Структурные единицы ПДД,\n Административного регламента"))
            .Replace("%***%", sb.ToString())) as Grid;
    }

    /// <summary>
    /// %y% is filled with the one-based position: entry 0 prints as "1" and entry 26 as "27". The
    /// third column takes the entry's regulations text instead of tick boxes.
    /// </summary>
    protected void new_row(StringBuilder s, string template, int row)
    {
      s.Append(template
                .Replace("%y%", (row + 1).ToString(CultureInfo.InvariantCulture))
                .Replace("%text_col0%", defaultFailDescriptionBCDE[row].number)
                .Replace("%text_col1%", defaultFailDescriptionBCDE[row].failDescription)
                .Replace("%text_col2%", defaultFailDescriptionBCDE[row].regulations)
      );
    }
  }
}
