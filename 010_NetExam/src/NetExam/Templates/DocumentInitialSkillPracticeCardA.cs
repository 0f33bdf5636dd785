/*
 * Builds a printable WPF practical-exam sheet for categories A and M and adds it to a
 * FixedDocument. The constructor builds the whole card once from an ExamArchiveEntry and stores it
 * in PracticeCard, and AppendToDocument only passes that stored element with the document to
 * GenerateUtils.new_page. The card is an outer grid that stacks a title, a header table, the
 * error-checklist table, an inspector footer and a student footer. Every caption goes through
 * Language.Instance.Get, with a Russian text as the fallback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Templates
{
	class DocumentInitialSkillPracticeCardA : DocumentTemplate
	{
		#region Constructors

		/// <summary>
		/// Констућтор
		/// </summary>
		/// <param name="examArchive"></param>
		public DocumentInitialSkillPracticeCardA(ExamArchiveEntry examArchive)
		{
            // The card is built here, so each AppendToDocument call reuses this one element
            // instead of building a new one.
            PracticeCard = GenerateCardPraktik(examArchive);
		}

		#endregion

		#region Overrides

		public override void AppendToDocument(FixedDocument doc)
		{
            GenerateUtils.new_page(doc, PracticeCard);
		}

		#endregion

		#region Methods
        /// <summary>
        /// Set only by the constructor, to the outer grid returned by GenerateCardPraktik.
        /// </summary>
        protected FrameworkElement PracticeCard;

		protected FrameworkElement GenerateCardPraktik(ExamArchiveEntry examArchive)
		{
			// The outer grid gets 18 auto-height rows and two columns, and rows 0 to 4 are filled
			// below. Each child spans all columns, so the card reads as one vertical stack.
			var table = new Grid { Width = 730 };
			while (table.RowDefinitions.Count <= 17) table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			while (table.ColumnDefinitions.Count < 2) table.ColumnDefinitions.Add(new ColumnDefinition());

			// Two localized lines joined by a newline form the subtitle under the main title.
			var subTitle = Language.Instance.Get("DocumentInitialSkillPracticeCard.ReportTitleSecondBaseLine1", "ПРОВЕДЕНИЯ ПРАКТИЧЕСКОГО ЭКЗАМЕНА НА ПРАВО УПРАВЛЕНИЯ ТРАНСПОРТНЫМИ")
				+ "\n" + Language.Instance.Get("DocumentInitialSkillPracticeCard.ReportTitleSecondBaseLine2", "СРЕДСТВАМИ КАТЕГОРИЙ \"А\" И \"М\" И ПОДКАТЕГОРИЙ \"А1\" И \"В1\"");

			var text = GenerateUtils.GetTextBlock("\n\n" + Language.Instance.Get("PrintForm.ReportTitleFirst", "ЭКЗАМЕНАЦИОННЫЙ ЛИСТ")
                 + "\n" + subTitle);
			text.FontSize = 14;
			text.FontWeight = FontWeights.Bold;
			text.Margin = new Thickness(0, 0, 0, 10);
            // A MaxWidth of 650 keeps the title block narrower than the 730-wide grid.
            text.MaxWidth = 650;
            table.Children.Add(text);
			// Grid.SetRow is not called here, so the title stays in row 0.
			Grid.SetColumnSpan(text, table.ColumnDefinitions.Count);			

			var tableInfo = GetHeaderTable(examArchive);
			table.Children.Add(tableInfo);
			tableInfo.Margin = new Thickness(0, 5, 0, 5);
			Grid.SetRow(tableInfo, 1);
			Grid.SetColumnSpan(tableInfo, table.ColumnDefinitions.Count);

			var result = GenerateExamCardPractice1Table(examArchive);
			table.Children.Add(result);
			result.Margin = new Thickness(0, 5, 0, 5);
			Grid.SetRow(result, 2);
			Grid.SetColumnSpan(result, table.ColumnDefinitions.Count);

			var footer = GetFooterInspector(examArchive, false);
			footer.Margin = new Thickness(0, 10, 0, 0);
			table.Children.Add(footer);
			Grid.SetRow(footer, 3);
			Grid.SetColumnSpan(footer, table.ColumnDefinitions.Count);

			// The footer variable is reused, and the student footer goes one row below the
			// inspector footer.
			footer = GetFooterStudent(examArchive);
			footer.Margin = new Thickness(0, 10, 0, 0);
			table.Children.Add(footer);
			Grid.SetRow(footer, 4);
			Grid.SetColumnSpan(footer, table.ColumnDefinitions.Count);

			return table;
		}

		protected FrameworkElement GenerateExamCardPractice1Table(ExamArchiveEntry examArchive)
		{
			// The 20 rows are laid out as rows 0–1 for the header, rows 2–18 for the 17 error
			// lines and row 19 for the result. Column 0 holds the number, column 1 the description
			// and columns 2–7 one cell per exercise.
			var table = new Grid();
			while (table.RowDefinitions.Count < 20) table.RowDefinitions.Add(new RowDefinition { MinHeight = 25 });
			while (table.ColumnDefinitions.Count < 8) table.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 29.1 });
			table.ColumnDefinitions[0].MaxWidth = 50;
			table.ColumnDefinitions[1].MinWidth = 450;
			// Columns 2–7 are raised from 29.1 to 41, so only column 0 keeps the 29.1 minimum,
			// capped at 50.
			for (var i = 2; i < 8; i++) table.ColumnDefinitions[i].MinWidth = 41;

			var border = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.SubParamNo", "N п/п"));
				table.Children.Add(border);
				// The number and description headers span rows 0 and 1, which leaves row 1 of
				// columns 2–7 for the blank cells added below.
				Grid.SetRowSpan(border, 2);

			border = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.FailListTableCaptionLine1",
                "Перечень ошибок") + "\n" + Language.Instance.Get("DocumentInitialSkillPracticeCard.FailListTableCaptionLine2",
                "(номера подпунктов Административного регламента)"));
			table.Children.Add(border);
			Grid.SetRowSpan(border, 2);
			Grid.SetColumn(border, 1);

			border = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.ExerciseNumCaption",
                "Номер упражнения"));
			table.Children.Add(border);
			Grid.SetColumn(border, 2);
			Grid.SetColumnSpan(border, 17);

			for (var i = 0; i < 6; i++)
			{
				border = GenerateUtils.GetNewBorder("");
				table.Children.Add(border);
				Grid.SetRow(border, 1);
				Grid.SetColumn(border, 2 + i);
			}
			for (var i = 0; i < 17; i++)
			{
				// For example, i = 0 gives row 2, the shown number 1 and GetFailDescription(0),
				// while i = 16 gives row 18 and the number 17.
				var row = 2 + i;
				var failId = i + 1;
				border = GenerateUtils.GetNewBorder(failId.ToString());
				table.Children.Add(border);
				Grid.SetRow(border, row);
				Grid.SetColumn(border, 0);
				// The description is left-aligned and wrapped, so long text stays inside column 1
				// instead of widening it.
				border = GenerateUtils.GetNewBorder(GetFailDescription(i));
                ((TextBlock)border.Child).Margin = new Thickness(5);
			    ((TextBlock) border.Child).TextAlignment = TextAlignment.Left;
			    ((TextBlock) border.Child).TextWrapping = TextWrapping.Wrap;

				table.Children.Add(border);
				Grid.SetRow(border, row);
				Grid.SetColumn(border, 1);

				// Six empty bordered cells per error row, one under each exercise column.
				for (var j = 0; j < 6; j++)
				{
					border = GenerateUtils.GetNewBorder("");
					table.Children.Add(border);
					Grid.SetRow(border, row);
					Grid.SetColumn(border, 2 + j);
				}
			}
			// Row 19 is the row right after the last error row, 18.
			var row1 = 19;

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.ExamResult", "Результат экзамена)"));
            ((TextBlock)border.Child).Margin = new Thickness(5);
		    ((TextBlock) border.Child).TextAlignment = TextAlignment.Left;


            table.Children.Add(border);
			Grid.SetRow(border, row1);
			// The result label spans the number and description columns.
			Grid.SetColumnSpan(border, 2);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.PassExam",
                "СДАН"));
            table.Children.Add(border);
			Grid.SetRow(border, row1);
			Grid.SetColumn(border, 2);
			// The "passed" cell spans columns 2–4 and the "not passed" cell spans 5–7, which
			// splits the six exercise columns in half.
			Grid.SetColumnSpan(border, 3);

            border = GenerateUtils.GetNewBorder(Language.Instance.Get("DocumentInitialSkillPracticeCard.NoPassExam",
                "НЕ СДАН"));
            table.Children.Add(border);
			Grid.SetRow(border, row1);
			Grid.SetColumn(border, 5);
			Grid.SetColumnSpan(border, 3);
			return table;
		}

		/// <summary>
		/// failId is zero-based and the key is one-based. For example, 0 gives the key suffix _01
		/// with the fallback defaultFailDescriptionA[0], and D2 pads 16 + 1 to _17.
		/// </summary>
		protected string GetFailDescription(int failId)
		{
			return Language.Instance.Get(
				string.Format("DocumentInitialSkillPracticeCard.FailDescription_{0:D2}", failId + 1), 
				defaultFailDescriptionA[failId]
			);
		}

		#endregion
	}
}
