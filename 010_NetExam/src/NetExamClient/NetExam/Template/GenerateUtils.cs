/*
 * Builds WPF elements for a printable fixed document form: bordered text and checkbox cells, title
 * rows with an underlined signature area, and pages that host a ready-made element. Each helper
 * returns a new element, and the composite helpers reuse GetTextBlock and GetNewBorder, then
 * change sizes, borders and alignment. Inc rewrites a comma-separated list of integers.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using TextAlignment = System.Windows.TextAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace NetExam.Template
{
    internal static class GenerateUtils
    {
        /// <summary>
        /// Adds one to each comma-separated integer and joins them back, for example "1,4" becomes
        /// "2,5"; an empty or non-numeric part makes int.Parse throw.
        /// </summary>
        public static string Inc(string str)
        {
            return string.Join(",", str.Split(',').ToList().Select(s => (int.Parse(s) + 1).ToString(CultureInfo.InvariantCulture)).ToArray());
        }

        public static Border GetNewBorder(string str)
        {
            return new Border
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0.5),
                Child = GetTextBlock(str)
            };
        }

        /// <summary>
        /// Base text style for cells: centered, wrapping, 10-point and ultra-condensed; callers
        /// override the size and alignment where needed.
        /// </summary>
        public static TextBlock GetTextBlock(string str)
        {
            return new TextBlock
            {
                Text = str,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 10,
                FontStretch = FontStretches.UltraCondensed
            };
        }

        public static Border GetNewBorderCheckBox(int count)
        {
            return new Border
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0.5),
                Child = GetCheckBoxes(count)
            };
        }

        /// <summary>
        /// Checkboxes stack vertically in the center of the cell; a count of zero or less gives an
        /// empty panel.
        /// </summary>
        public static StackPanel GetCheckBoxes(int count)
        {
            var panel = new StackPanel();
            panel.HorizontalAlignment = HorizontalAlignment.Center;
            panel.VerticalAlignment = VerticalAlignment.Center;
            for (var i = 0; i < count; i++)
            {
                panel.Children.Add(new CheckBox());
            }

            return panel;
        }

        /// <summary>
        /// The title is docked first, and the signature panel comes last, so it fills the remaining
        /// width by default; it is named "Signature".
        /// </summary>
        public static DockPanel GetPanelTitle_Content(string title, string content, string underContent = "")
        {
            var stackPanel = new DockPanel
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(5, 2, 5, 2)
            };
            var textBlock = GetTextBlock(title);
            textBlock.FontSize = 14;
            textBlock.HorizontalAlignment = HorizontalAlignment.Left;
            textBlock.VerticalAlignment = VerticalAlignment.Top;

            stackPanel.Children.Add(textBlock);
            var otherPanel = GetPanelSignature(underContent, content);
            otherPanel.Margin = new Thickness(10,0,0,0);
            otherPanel.VerticalAlignment = VerticalAlignment.Top;
            otherPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
            otherPanel.Name = "Signature";
            stackPanel.Children.Add(otherPanel);
            return stackPanel;
        }

        /// <summary>
        /// The content text sits above a border that draws only a top line, so the line works as a
        /// signature rule with the 8-point underContent caption printed beneath it.
        /// </summary>
        public static StackPanel GetPanelSignature(string underContent, string content="")
        {
            var stackPanel = new StackPanel
                { Orientation = Orientation.Vertical, VerticalAlignment = VerticalAlignment.Stretch };
            var textBlock = GetTextBlock(content);
            textBlock.FontSize = 14;
            textBlock.HorizontalAlignment = HorizontalAlignment.Left;
            
            stackPanel.Children.Add(textBlock);
            var border = GetNewBorder(underContent);
            border.BorderThickness = new Thickness(0, 0.5, 0, 0);
            border.VerticalAlignment = VerticalAlignment.Top;
            border.HorizontalAlignment = HorizontalAlignment.Stretch;
            ((TextBlock)border.Child).FontSize = 8;
            stackPanel.Children.Add(border);
            return stackPanel;
        }
    
        /// <summary>
        /// The page is added to the document before its FixedPage is set; p becomes the page's only
        /// child, 28 units from the left and 15 from the top.
        /// </summary>
        public static void NewPage(FixedDocument doc, FrameworkElement p)
        {
            var page2 = new PageContent()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            doc.Pages.Add(page2);

            page2.Child = new FixedPage()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            page2.Child.Children.Add(p);
            FixedPage.SetLeft(page2.Child.Children[0], 28);
            FixedPage.SetTop(page2.Child.Children[0], 15);
        }
    }
}
