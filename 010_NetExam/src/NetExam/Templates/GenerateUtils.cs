/*
 * Builds WPF elements for printed exam forms: bordered, centred 10-point text cells, bordered
 * columns of disabled check boxes, and title panels whose content sits above a thin rule carrying
 * small text. GetTextBlock is the base that the cell and signature helpers restyle after creating
 * it. new_page wraps a finished element in a FixedPage and adds it to a FixedDocument.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using TextAlignment = System.Windows.TextAlignment;
using UIElement = System.Windows.UIElement;

namespace Dorleria.NetExam.Templates
{
    static class GenerateUtils
    {
		/// <summary>
		/// Parses each comma-separated part as an int, adds one and rejoins with invariant digits,
		/// so "1,5" becomes "2,6"; an empty or non-numeric part, as in "" or "1,,2", makes
		/// int.Parse throw.
		/// </summary>
		public static string Inc(this string str)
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
		public static TextBlock GetTextBlock(string str)
		{
			return new TextBlock
			{
				Text = str,
				TextAlignment = TextAlignment.Center,
				TextWrapping = TextWrapping.Wrap,
				VerticalAlignment = VerticalAlignment.Center,
				FontSize = 10,
				FontStretch = FontStretch.FromOpenTypeStretch(1),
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
		/// A count of zero or less yields an empty panel; the boxes are disabled, so they cannot be
		/// ticked on screen.
		/// </summary>
		public static StackPanel GetCheckBoxes(int count)
		{
			StackPanel lResult = new StackPanel();
			lResult.HorizontalAlignment = HorizontalAlignment.Center;
			lResult.VerticalAlignment = VerticalAlignment.Center;
			for (int i = 0; i < count; i++)
			{
				lResult.Children.Add(new CheckBox
				{
					IsEnabled = false,
				});
			}

			return lResult;
		}

		/// <summary>
		/// The title docks left, and the signature panel, as the last child, fills the remaining
		/// width. Note that underContent is passed first to GetPanelSignature.
		/// </summary>
		public static DockPanel GetPanelTitle_Content(string title, string content, string underContent = "")
		{
			//контэнт на панэле во всю ширину и прижат к левому краю
			DockPanel mainPanel = new DockPanel
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				Margin = new Thickness(5, 2, 5, 2)
			};
			TextBlock labelTitle = GetTextBlock(title);
			labelTitle.FontSize = 14;
			labelTitle.HorizontalAlignment = HorizontalAlignment.Left;
			labelTitle.VerticalAlignment = VerticalAlignment.Top;
			mainPanel.Children.Add(labelTitle);


			StackPanel signature = GetPanelSignature(underContent, content);
			signature.Margin = new Thickness(10, 0, 0, 0);
			signature.VerticalAlignment = VerticalAlignment.Top;
			signature.HorizontalAlignment = HorizontalAlignment.Stretch;
			signature.Name = "Signature";
			mainPanel.Children.Add(signature);
			return mainPanel;
		}

		public static StackPanel GetPanelSignature(string underContent, string content = "")
		{
			StackPanel result = new StackPanel
			{
				Orientation = Orientation.Vertical,
				VerticalAlignment = VerticalAlignment.Stretch,
			};

			TextBlock label = GetTextBlock(content);
			label.FontSize = 14;
			label.HorizontalAlignment = HorizontalAlignment.Left;
			result.Children.Add(label);

			// Only the top edge is kept, drawing a rule between content and underContent; the
			// TextBlock cast below holds because GetNewBorder always sets a TextBlock child.
			Border innerText = GetNewBorder(underContent);
			innerText.BorderThickness = new Thickness(0, 0.5, 0, 0);
			innerText.VerticalAlignment = VerticalAlignment.Top;
			innerText.HorizontalAlignment = HorizontalAlignment.Stretch;

			((TextBlock)innerText.Child).FontSize = 8;
			result.Children.Add(innerText);
			return result;
		}

		public static void new_page(FixedDocument doc, FrameworkElement p)
		{
			PageContent page = new PageContent
			{
				HorizontalAlignment = HorizontalAlignment.Stretch
			};
			// The element is placed 28 units from the left and 15 from the top. p must not already
			// have a parent, or adding it to the page's children throws.
			doc.Pages.Add(page);
			page.Child = new FixedPage
			{
				HorizontalAlignment = HorizontalAlignment.Stretch
			};
			page.Child.Children.Add(p);
			FixedPage.SetLeft(page.Child.Children[0], 28);
			FixedPage.SetTop(page.Child.Children[0], 15);
		}

	}
}
