/*
 * Builds a two-page printable exam sheet for one student's exam record. The first page shows the
 * student's name and birth date, then, for each archive entry of the same exam and student, a
 * table of question numbers, given answers and the correct answers to wrong ones, followed by a
 * pass or fail line. The second page holds two identical blank practical-exam blocks for examiners
 * to fill in by hand. The constructor builds both pages up front. Derived classes supply only the
 * two footer texts, and AppendToDocument adds the pages to a FixedDocument in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;

namespace Dorleria.NetExam.Templates
{
	/// <summary>
	/// Abstract so that variants can differ only in footer wording. All grid layout, data lookup
	/// and page order live here, and a subclass only overrides the two footer methods.
	/// </summary>
	internal abstract class DocumentExamSelfMovingMashinesRegularTemplateBase : IFrameworkElementGenerator, IDocumentGenerator
	{
		/// <summary>
		/// Theory-result page, built once in the constructor from ExamArchive and never rebuilt, so
		/// later changes to the entry are not reflected.
		/// </summary>
		protected FrameworkElement FirstPage;
		/// <summary>
		/// Blank practical-exam page. It is also the only element GetFrameworkElement exposes.
		/// </summary>
		protected FrameworkElement SecondPage;
		/// <summary>
		/// Entry whose student the sheet is for. Name, birthday, StudentId, VehicleCategory and
		/// Exam are read from it, and Exam's other archive entries and answers are reached through
		/// it.
		/// </summary>
		protected ExamArchiveEntry ExamArchive;

		/// <summary>
		/// Invoked from GenerateFirstPage while the base constructor runs, so an override executes
		/// before the derived constructor body. It may rely only on derived field initializers, not
		/// on state set in the derived constructor. It receives an empty TextBlock whose layout is
		/// set afterwards.
		/// </summary>
		protected abstract void GenerateTheoryFooter(TextBlock textbox);
		/// <summary>
		/// Invoked from GenerateSecondPage during the base constructor, under the same rule as the
		/// theory footer. Text alignment is forced to left after the override returns.
		/// </summary>
		protected abstract void GeneratePracticeFooter(TextBlock textbox);

		/// <summary>
		/// Builds both pages eagerly, so any database lookup failure in page generation surfaces as
		/// a constructor exception and no half-built template is returned.
		/// </summary>
		public DocumentExamSelfMovingMashinesRegularTemplateBase(ExamArchiveEntry examArchive, double width, double height)
		{
			// Must be assigned before the page builders run, because both read ExamArchive.
			ExamArchive = examArchive;
			FirstPage = GenerateFirstPage(width, height);
			SecondPage = GenerateSecondPage(width, height);
		}

		/// <summary>
		/// Returns only the practical page; the theory page is reachable only through
		/// AppendToDocument.
		/// </summary>
		public FrameworkElement GetFrameworkElement()
		{
			return SecondPage;
		}

		/// <summary>
		/// Adds the theory page first and the practical page second, which fixes their order in the
		/// printed document.
		/// </summary>
		public void AppendToDocument(FixedDocument doc)
		{
			GenerateUtils.new_page(doc, FirstPage);
			GenerateUtils.new_page(doc, SecondPage);
		}

		/// <summary>
		/// Lays out a 13-row, 2-column grid. Rows 1-4 hold identity fields, row 5 is a spacer, rows
		/// 6 onward hold one nested table per test entry, and rows 10 and 11 hold the scoring
		/// header and the theory footer.
		/// </summary>
		public FrameworkElement GenerateFirstPage(double width, double height)
		{
			Grid fullGrid = new Grid { Width = width, Height = height };
			while (fullGrid.RowDefinitions.Count <= 12) { fullGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 15 }); };
			while (fullGrid.ColumnDefinitions.Count < 2) { fullGrid.ColumnDefinitions.Add(new ColumnDefinition()); };
			// Column 0 is fixed at 150, and column 1 keeps the default star width and takes the
			// rest of the page width.
			fullGrid.ColumnDefinitions[0].Width = new GridLength(150);
			TextBlock title = GenerateUtils.GetTextBlock(Language.Instance.Get("", "ЭКЗАМЕНАЦИОННЫЙ ЛИСТ"));
			title.FontSize = 14;
			title.FontWeight = FontWeights.Bold;
			title.Margin = new Thickness(0, 0, 0, 10);
			title.MaxWidth = 490;
			fullGrid.Children.Add(title);
			Grid.SetColumnSpan(title, 2);
			// GetPanelTitle_Content builds a panel whose value TextBlock is named "content". That
			// child is looked up by name to force left alignment, so a renamed child would make
			// the cast fail.
			DockPanel panelContent = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Фамилия:"), ExamArchive.LastName, "");
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "content")).HorizontalAlignment = HorizontalAlignment.Left;
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "content")).TextAlignment = TextAlignment.Left;
			fullGrid.Children.Add(panelContent);
			Grid.SetColumn(panelContent, 0);
			Grid.SetRow(panelContent, 1);
			// The span of 21 exceeds the two columns; Grid clamps spans to the columns it has, so
			// the panel covers both.
			Grid.SetColumnSpan(panelContent, 21);
			panelContent = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Имя:"), ExamArchive.FirstName, "");
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "content")).HorizontalAlignment = HorizontalAlignment.Left;
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "content")).TextAlignment = TextAlignment.Left;
			fullGrid.Children.Add(panelContent);
			Grid.SetColumn(panelContent, 0);
			Grid.SetRow(panelContent, 2);
			Grid.SetColumnSpan(panelContent, 21);
			panelContent = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Отчество:"), ExamArchive.MiddleName, "");
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "content")).HorizontalAlignment = HorizontalAlignment.Left;
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "content")).TextAlignment = TextAlignment.Left;
			fullGrid.Children.Add(panelContent);
			Grid.SetColumn(panelContent, 0);
			Grid.SetRow(panelContent, 3);
			Grid.SetColumnSpan(panelContent, 21);
			// ToShortDateString formats with the current culture, so the printed date layout
			// follows the machine's regional settings.
			panelContent = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Дата рождения:"), ExamArchive.Birthday.ToShortDateString(), "");
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "content")).HorizontalAlignment = HorizontalAlignment.Left;
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "content")).TextAlignment = TextAlignment.Left;
			fullGrid.Children.Add(panelContent);
			Grid.SetColumn(panelContent, 0);
			Grid.SetRow(panelContent, 4);
			Grid.SetColumnSpan(panelContent, 21);
			// A newline-only text in row 5 separates the identity block from the test tables.
			TextBlock t = GenerateUtils.GetTextBlock("\n");
			fullGrid.Children.Add(t);
			Grid.SetColumn(t, 0);
			Grid.SetRow(t, 5);
			Grid.SetColumnSpan(panelContent, 21);
			
			// Test tables start at row 6 and take one row each. Rows 10 and 11 are fixed, so a
			// fifth entry would land on the scoring header row.
			int row = 6;
			// Selects every archive entry of the same exam for the same student, including this
			// one, so each test type taken appears on the sheet.
			foreach (ExamArchiveEntry examArchive in ExamArchive.Exam.ArchiveEntries.Where(ae => ae.StudentId == ExamArchive.StudentId))
			{
				// Uses the name of the first ticket category linked to the entry's test type.
				// First throws if the test type has no links.
				string category = examArchive.TestType.TestTypesToTicketCategoriesLinks.Select(link => link.TicketCategory).First().Name;

				// A test type name not matched below leaves the heading empty, and the table is
				// still drawn.
				string testTypeName = "";
				// Maps the stored test type name to a printed heading. AttemptNumber above 1
				// selects the repeat-attempt wording, so attempt 2 of the same test gets the
				// variant with the repeat suffix.
				if (examArchive.TestType.Name == "Правила дорожного движения" && examArchive.AttemptNumber > 1) testTypeName = "Теоретический экзамен по правилам дорожного движения (повторный).";
				else if (examArchive.TestType.Name == "Правила дорожного движения") testTypeName = "Теоретический экзамен по правилам дорожного движения.";
				else if (examArchive.TestType.Name == "Эксплуатация машин и оборудования" || examArchive.TestType.Name == "Эксплуатация машин и оборудования по выбранной категории")
				{
					// The two machine-operation names share one heading, with the linked category
					// name substituted for {0}.
					if (examArchive.AttemptNumber > 1) testTypeName = String.Format("Теоретический экзамен по эксплуатации машин и оборудования для лиц, сдающих экзамен на категорию {0} и получивших квалификацию тракториста-машиниста (повторный).", category);
					else testTypeName = String.Format("Теоретический экзамен по эксплуатации машин и оборудования для лиц, сдающих экзамен на категорию {0} и получивших квалификацию тракториста-машиниста.", category);
				}
				else if (examArchive.TestType.Name == "Безопасная эксплуатация самоходных машин" && examArchive.AttemptNumber > 1) testTypeName = "Теоретический экзамен по безопасной эксплуатации самоходных машин (повторный).";
				else if (examArchive.TestType.Name == "Безопасная эксплуатация самоходных машин") testTypeName = "Теоретический экзамен по безопасной эксплуатации самоходных машин.";
				else if (examArchive.TestType.Name == "Эксплуатация машин и оборудования для квалификации тракториста-машиниста")
				{
					if (examArchive.AttemptNumber > 1) testTypeName = "Теоретический экзамен по эксплуатации машин и оборудования для квалификации тракториста-машиниста (повторный).";
					else testTypeName = "Теоретический экзамен по эксплуатации машин и оборудования для квалификации тракториста-машиниста.";
				}

				// Answers for this student and this entry's test type, ordered by original
				// question number. Their count plus one becomes the column count, for example 20
				// answers give 21 columns: one label column and twenty question columns.
				ExamStudent[] answers = examArchive.Exam.ExamStudents.Where(es => es.StudentId == examArchive.StudentId && es.Question.Ticket.TestType == examArchive.TestType).OrderBy(o => o.Question.OriginalNum).ToArray();

				// Each entry gets its own nested grid placed in the current row.
				AddTestType(fullGrid, examArchive, testTypeName, row, answers.Length + 1);
				row++;
			}

			// Fixed at row 10, spanning both columns, as the heading for the footer in row 11.
			t = GenerateUtils.GetTextBlock("Система оценки");
			fullGrid.Children.Add(t);
			t.FontWeight = FontWeights.Bold;
			t.HorizontalAlignment = HorizontalAlignment.Stretch;
			t.TextAlignment = TextAlignment.Center;
			Grid.SetRow(t, 10);
			Grid.SetColumnSpan(t, 2);

			// The derived class fills this TextBlock; margin and alignment are applied after it
			// returns, overriding any it set.
			t = GenerateUtils.GetTextBlock("");
			GenerateTheoryFooter(t);
			fullGrid.Children.Add(t);
			t.Margin = new Thickness(20, 0, 0, 0);
			t.HorizontalAlignment = HorizontalAlignment.Stretch;
			t.TextAlignment = TextAlignment.Left;
			Grid.SetRow(t, 11);
			Grid.SetColumnSpan(t, 2);
			return fullGrid;
		}

		/// <summary>
		/// Builds one nested table with six rows. Row 0 holds the heading, row 1 date, ticket and
		/// category, rows 2-4 question numbers, given answers and correct answers, and row 5 the
		/// final grade. Columns must equal the answer count plus one, because rows 3 and 4 index
		/// answers by column minus one.
		/// </summary>
		private void AddTestType(Grid mainGrid, ExamArchiveEntry examArchive, string testTypeName, int row, int columns)
		{
			Grid fullGrid = new Grid { Width = mainGrid.Width };
			while (fullGrid.RowDefinitions.Count <= 5) { fullGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = mainGrid.RowDefinitions[0].MinHeight }); };
			while (fullGrid.ColumnDefinitions.Count < columns) { fullGrid.ColumnDefinitions.Add(new ColumnDefinition()); };
			// Label column matches the 150 width of the main grid's first column, so the labels
			// line up with the identity fields above.
			fullGrid.ColumnDefinitions[0].Width = new GridLength(150);

			mainGrid.Children.Add(fullGrid);
			Grid.SetRow(fullGrid, row);
			Grid.SetColumnSpan(fullGrid, 2);

			TextBlock tb = GenerateUtils.GetTextBlock(testTypeName);
			tb.HorizontalAlignment = HorizontalAlignment.Left;
			tb.FontWeight = FontWeights.Bold;
			tb.Margin = new Thickness(30, 0, 0, 0);
			fullGrid.Children.Add(tb);
			Grid.SetColumn(tb, 0);
			Grid.SetColumnSpan(tb, columns);
			Grid.SetRow(tb, 0);

			// The date printed is the exam's own date, not the entry's.
			DockPanel panelContent = GenerateUtils.GetPanelTitle_Content("Дата", examArchive.Exam.Dt.ToShortDateString(), "");
			fullGrid.Children.Add(panelContent);
			Grid.SetColumn(panelContent, 0);
			Grid.SetColumnSpan(panelContent, 1);
			Grid.SetRow(panelContent, 1);
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "title")).FontWeight = FontWeights.Bold;
			((Border)GenerateUtils.FindChildByName(panelContent, "underContent")).BorderThickness = new Thickness(0, 1, 0, 0);

			// The ticket comes from the first matching answer. Remove(1, 7) drops seven characters
			// starting at index 1, keeping the first character and everything after the eighth,
			// and it throws if the ticket name is shorter than eight characters.
			string ticketNum = examArchive.Exam.ExamStudents.First(es => es.StudentId == examArchive.StudentId && es.Question.Ticket.TestType == examArchive.TestType).Question.Ticket.Name.Remove(1, 7);
			// Empty title text here is filled next with a bold word followed by a number sign,
			// added as inlines.
			panelContent = GenerateUtils.GetPanelTitle_Content("", ticketNum, "");
			panelContent.HorizontalAlignment = HorizontalAlignment.Left;
			fullGrid.Children.Add(panelContent);
			Grid.SetColumn(panelContent, 1);
			Grid.SetColumnSpan(panelContent, 3);
			Grid.SetRow(panelContent, 1);
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "title")).Inlines.Add(new Bold(new Run("Билет")));
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "title")).Inlines.Add(new Run(" №"));
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "content")).HorizontalAlignment = HorizontalAlignment.Left;
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "content")).TextAlignment = TextAlignment.Left;
			((Border)GenerateUtils.FindChildByName(panelContent, "underContent")).BorderThickness = new Thickness(0, 1, 0, 0);

			// Looks up the printed category value by VehicleCategory. First throws if the key is
			// missing from StudentCategories.
			panelContent = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "категория"), NetExam.DB.Database.StudentCategories.First(e => e.Key == examArchive.VehicleCategory).Value, "");
			panelContent.HorizontalAlignment = HorizontalAlignment.Right;
			fullGrid.Children.Add(panelContent);
			Grid.SetColumn(panelContent, 2);
			// Starting at column 2 with a span of the full column count runs past the end, and
			// Grid clamps it to reach the last column, so the right-aligned panel sits at the far
			// right.
			Grid.SetColumnSpan(panelContent, columns);
			Grid.SetRow(panelContent, 1);
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "title")).FontWeight = FontWeights.Bold;
			((Border)GenerateUtils.FindChildByName(panelContent, "underContent")).BorderThickness = new Thickness(0, 1, 0, 0);

			Border border = GenerateUtils.GetNewBorder("№№ вопросов");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).TextAlignment = TextAlignment.Left;
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetColumn(border, 0);
			Grid.SetRow(border, 2);

			// Header numbers run 1 to columns - 1, a sequential count and not the questions'
			// original numbers.
			for (int i = 1; i < columns; i++)
			{
				border = GenerateUtils.GetNewBorder(String.Format("{0}", i));
				fullGrid.Children.Add(border);
				Grid.SetColumn(border, i);
				Grid.SetRow(border, 2);
			}

			border = GenerateUtils.GetNewBorder("№№ ответов");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).TextAlignment = TextAlignment.Left;
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetColumn(border, 0);
			Grid.SetRow(border, 3);

			// Same filter and ordering as the query in GenerateFirstPage, so its length matches
			// the columns passed in as long as the data has not changed between the two calls.
			ExamStudent[] answers = examArchive.Exam.ExamStudents.Where(es => es.StudentId == examArchive.StudentId && es.Question.Ticket.TestType == examArchive.TestType).OrderBy(o => o.Question.OriginalNum).ToArray();
			for (int i = 1; i < columns; i++)
			{
				// A null or empty AnswerNumber prints a dash. Otherwise the value goes through
				// GenerateUtils.Inc before display.
				border = GenerateUtils.GetNewBorder(String.IsNullOrEmpty(answers[i - 1].AnswerNumber) ? "-" : GenerateUtils.Inc(answers[i - 1].AnswerNumber));
				fullGrid.Children.Add(border);
				Grid.SetColumn(border, i);
				Grid.SetRow(border, 3);
			}

			border = GenerateUtils.GetNewBorder("Отметка экзаменатора");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).TextAlignment = TextAlignment.Left;
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetColumn(border, 0);
			Grid.SetRow(border, 4);

			for (int i = 1; i < columns; i++)
			{
				string trueAnswerNumbers = "";
				// For a wrong answer, lists every correct answer's OrdinalNumber plus one,
				// comma-joined with the invariant culture, so ordinals 0 and 2 print "1,3".
				// Correct answers leave the cell blank.
				if (!answers[i - 1].IsCorrect) trueAnswerNumbers = string.Join(",", NetExam.DB.Database.GetCorrectAnswerToQuestion(answers[i - 1].QuestionId).Select(a => (a.OrdinalNumber + 1).ToString(CultureInfo.InvariantCulture) ).ToArray() );
				border = GenerateUtils.GetNewBorder(trueAnswerNumbers);
				fullGrid.Children.Add(border);
				Grid.SetColumn(border, i);
				Grid.SetRow(border, 4);
			}

			// Full-width bottom row whose border receives the grade and signature panel.
			border = GenerateUtils.GetNewBorder("");
			fullGrid.Children.Add(border);
			Grid.SetColumn(border, 0);
			Grid.SetRow(border, 5);
			Grid.SetColumnSpan(border, columns);
			AddFinalGrade(border, examArchive);
		}

		/// <summary>
		/// Fills the border with a horizontal row: grade field, then signature and examiner-name
		/// lines. A null entry leaves the grade blank for handwriting, which is how the practical
		/// stages call it.
		/// </summary>
		private void AddFinalGrade(Border border, ExamArchiveEntry examArchive)
		{
			StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
			border.Child = panel;
			string content = "";
			// ExamResult true selects the passed wording and false the failed one, each read
			// through Language with a built-in fallback text.
			if (examArchive != null) content = examArchive.ExamResult ? Language.Instance.Get("PrintForm.ReportDone", "сдал") : Language.Instance.Get("PrintForm.ReportUnDone", "не сдал");
			DockPanel grade = GenerateUtils.GetPanelTitle_Content("Итоговая оценка экзаменатора (сдал/не сдал)", content, "");
			grade.Margin = new Thickness(2, 2, 5, 2);
			grade.HorizontalAlignment = HorizontalAlignment.Left;
			grade.Width = 300;
			panel.Children.Add(grade);
			((TextBlock)GenerateUtils.FindChildByName(grade, "title")).HorizontalAlignment = HorizontalAlignment.Left;

			// Left margin of 200 pushes the signature lines to the right of the fixed 300-wide
			// grade field.
			StackPanel sp = GenerateUtils.GetPanelSignature("(подпись)", "");
			sp.HorizontalAlignment = HorizontalAlignment.Right;
			sp.Margin = new Thickness(200, 0, 0, 0);
			sp.MinWidth = 50;
			panel.Children.Add(sp);

			sp = GenerateUtils.GetPanelSignature("(ФИО экзаменатора)", "");
			sp.HorizontalAlignment = HorizontalAlignment.Right;
			sp.Margin = new Thickness(20, 0, 0, 0);
			sp.MinWidth = 150;
			panel.Children.Add(sp);
		}

		/// <summary>
		/// Five auto-height rows: two practical blocks, the footer, and the acknowledgement line.
		/// Row 4 stays empty.
		/// </summary>
		private FrameworkElement GenerateSecondPage(double width, double height)
		{
			Grid fullGrid = new Grid { Width = width, Height = height };
			while (fullGrid.RowDefinitions.Count <= 4) { fullGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); };

			// AddBlock is called twice to print two identical practical-exam blocks, one above the
			// other.
			Grid grd = AddBlock(width);
			fullGrid.Children.Add(grd);
			Grid.SetRow(grd, 0);

			grd = AddBlock(width);
			fullGrid.Children.Add(grd);
			Grid.SetRow(grd, 1);

			TextBlock t = GenerateUtils.GetTextBlock("");
			// The derived footer runs before alignment is forced to left, so an override cannot
			// keep a different alignment.
			GeneratePracticeFooter(t);
			t.TextAlignment = TextAlignment.Left;
			fullGrid.Children.Add(t);
			Grid.SetRow(t, 2);

			// Empty content with a "подпись" caption leaves an underlined space for the student's
			// signature.
			DockPanel panelContent = GenerateUtils.GetPanelTitle_Content("С экзаменационным листом ознакомлен", "", "подпись");
			fullGrid.Children.Add(panelContent);
			Grid.SetRow(panelContent, 3);
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "title")).FontWeight = FontWeights.Bold;
			return fullGrid;
		}

		private Grid AddBlock(double width)
		{
			Grid fullGrid = new Grid { Width = width };
			while (fullGrid.RowDefinitions.Count <= 3) { fullGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); };
			fullGrid.RowDefinitions[0].Height = new GridLength(20);
			while (fullGrid.ColumnDefinitions.Count < 2) { fullGrid.ColumnDefinitions.Add(new ColumnDefinition()); };

			TextBlock test = GenerateUtils.GetTextBlock("Практический экзамен");
			fullGrid.Children.Add(test);
			test.FontWeight = FontWeights.Bold;
			test.TextAlignment = TextAlignment.Center;
			test.HorizontalAlignment = HorizontalAlignment.Center;
			test.VerticalAlignment = VerticalAlignment.Center;

			// Category is looked up by the student's VehicleCategory, and First throws if no key
			// matches.
			DockPanel panelContent = GenerateUtils.GetPanelTitle_Content("Категория", NetExam.DB.Database.StudentCategories.First(e => e.Key == ExamArchive.VehicleCategory).Value, "");
			panelContent.HorizontalAlignment = HorizontalAlignment.Center;
			panelContent.VerticalAlignment = VerticalAlignment.Center;
			fullGrid.Children.Add(panelContent);
			Grid.SetColumn(panelContent, 1);
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "title")).FontWeight = FontWeights.Bold;
			((Border)GenerateUtils.FindChildByName(panelContent, "underContent")).BorderThickness = new Thickness(0, 1, 0, 0);

			// Both stages take the full page width and span the two columns of this block.
			Grid grd = AddStage1(width);
			fullGrid.Children.Add(grd);
			Grid.SetRow(grd, 1);
			Grid.SetColumnSpan(grd, 2);

			grd = AddStage2(width);
			fullGrid.Children.Add(grd);
			Grid.SetRow(grd, 2);
			Grid.SetColumnSpan(grd, 2);
			return fullGrid;
		}

		private Grid AddStage1(double width)
		{
			Grid fullGrid = new Grid { Width = width };
			while (fullGrid.RowDefinitions.Count <= 9) { fullGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); };
			fullGrid.RowDefinitions[0].Height = new GridLength(20);
			while (fullGrid.ColumnDefinitions.Count < 12) { fullGrid.ColumnDefinitions.Add(new ColumnDefinition()); };
			fullGrid.ColumnDefinitions[0].Width = new GridLength(190);

			StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
			fullGrid.Children.Add(panel);

			TextBlock tb = GenerateUtils.GetTextBlock("I этап");
			tb.VerticalAlignment = VerticalAlignment.Top;
			tb.Margin = new Thickness(5, 0, 25, 2);
			tb.FontWeight = FontWeights.Bold;
			panel.Children.Add(tb);

			// The content is only spaces, giving the underlined area some width for a handwritten
			// date.
			DockPanel panelContent = GenerateUtils.GetPanelTitle_Content("Дата", "           ", "");
			panelContent.VerticalAlignment = VerticalAlignment.Top;
			panelContent.Margin = new Thickness(5, 0, 5, 4);
			panel.Children.Add(panelContent);
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "title")).FontWeight = FontWeights.Bold;
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "title")).Margin = new Thickness(0, 0, 0, 0);
			((TextBlock)GenerateUtils.FindChildByName(panelContent, "title")).VerticalAlignment = VerticalAlignment.Top;
			((Border)GenerateUtils.FindChildByName(panelContent, "underContent")).BorderThickness = new Thickness(0, 1, 0, 0);

			// Spanning rows 1 and 2 lets one label cover both the task-number row and the
			// task-name row.
			Border border = GenerateUtils.GetNewBorder("Номер задания");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 1);
			Grid.SetRowSpan(border, 2);

			((TextBlock)GenerateUtils.FindChildByName(panelContent, "title")).HorizontalAlignment = HorizontalAlignment.Left;

			// Task numbers 1 to 11 go in the columns that hold the task names placed below.
			for (int i = 1; i < 12; i++)
			{
				border = GenerateUtils.GetNewBorder(String.Format("{0}", i));
				fullGrid.Children.Add(border);
				Grid.SetRow(border, 1);
				Grid.SetColumn(border, i);
			}

			border = GenerateUtils.GetNewBorder("Пуск двигателя");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 1);

			border = GenerateUtils.GetNewBorder("Габаритный коридор");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 2);

			border = GenerateUtils.GetNewBorder("Змейка");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 3);

			border = GenerateUtils.GetNewBorder("Остановка и трогание на подъеме");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 4);

			border = GenerateUtils.GetNewBorder("Разворот");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 5);

			border = GenerateUtils.GetNewBorder("Постановка в бокс задним ходом");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 6);

			border = GenerateUtils.GetNewBorder("Разгон-торможение у заданной линии");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 7);

			border = GenerateUtils.GetNewBorder("Агрегатирование с навесной машиной");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 8);

			border = GenerateUtils.GetNewBorder("Агрегатирование с прицепом");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 9);

			border = GenerateUtils.GetNewBorder("Постановка в агрегате с прицепом в бокс задним ходом");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 10);

			border = GenerateUtils.GetNewBorder("Пуск двиг. и опробование раб. органов сам.с/х маш.");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 11);

			border = GenerateUtils.GetNewBorder("Группа сложности");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 3);
			Grid.SetColumn(border, 0);
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;

			ArrayList Categories = new ArrayList { 1, 2, 2, 2, 1, 2, 2, 2, 1, 1, 1 };

			for (int i = 1; i < 12; i++)
			{
				border = GenerateUtils.GetNewBorder(string.Format("{0}", Categories[i - 1]));
				fullGrid.Children.Add(border);
				Grid.SetRow(border, 3);
				Grid.SetColumn(border, i);
			}

			// Penalty rule text spans all 12 columns in row 4.
			border = GenerateUtils.GetNewBorder("Штрафные баллы за каждую ошибку: грубые – 5 баллов; средние – 3 балла; мелкие – 1 балл.");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 4);
			Grid.SetColumnSpan(border, 12);
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;

			border = GenerateUtils.GetNewBorder("Количество ошибок");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 5);
			Grid.SetColumn(border, 0);
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;

			for (int i = 1; i < 12; i++)
			{
				// Each cell prints three labelled lines with nothing filled in, for the examiner
				// to write error counts.
				border = GenerateUtils.GetNewBorder("Груб-\nСред-\nМелк-");
				((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;
				fullGrid.Children.Add(border);
				Grid.SetRow(border, 5);
				Grid.SetColumn(border, i);
			}

			border = GenerateUtils.GetNewBorder("Штрафные баллы");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 6);
			Grid.SetColumn(border, 0);
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;

			// Penalty points and examiner marks, rows 6 and 7, are left blank for manual entry.
			for (int i = 1; i < 12; i++)
			{
				border = GenerateUtils.GetNewBorder("");
				fullGrid.Children.Add(border);
				Grid.SetRow(border, 6);
				Grid.SetColumn(border, i);
			}

			border = GenerateUtils.GetNewBorder("Оценка экзаменатора (вып./не вып.)");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 7);
			Grid.SetColumn(border, 0);
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;

			for (int i = 1; i < 12; i++)
			{
				border = GenerateUtils.GetNewBorder("");
				fullGrid.Children.Add(border);
				Grid.SetRow(border, 7);
				Grid.SetColumn(border, i);
			}

			border = GenerateUtils.GetNewBorder("");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 8);
			Grid.SetColumnSpan(border, 12);
			// Passing null leaves the stage grade empty, so it is filled in by hand.
			AddFinalGrade(border, null);
			return fullGrid;
		}

		private Grid AddStage2(double width)
		{
			Grid fullGrid = new Grid { Width = width };
			while (fullGrid.RowDefinitions.Count <= 7) { fullGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); };
			while (fullGrid.ColumnDefinitions.Count < 6) { fullGrid.ColumnDefinitions.Add(new ColumnDefinition()); };
			fullGrid.ColumnDefinitions[0].Width = new GridLength(190);

			TextBlock tb = GenerateUtils.GetTextBlock("II этап");
			tb.HorizontalAlignment = HorizontalAlignment.Left;
			tb.VerticalAlignment = VerticalAlignment.Top;
			tb.Margin = new Thickness(5, 2, 25, 2);
			tb.FontWeight = FontWeights.Bold;
			fullGrid.Children.Add(tb);
			Grid.SetColumnSpan(tb, 6);

			Border border = GenerateUtils.GetNewBorder("Номер задания");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 1);
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;

			// Numbers 1 to 5 head the route-task columns.
			for (int i = 1; i < 6; i++)
			{
				border = GenerateUtils.GetNewBorder(String.Format("{0}", i));
				fullGrid.Children.Add(border);
				Grid.SetRow(border, 1);
				Grid.SetColumn(border, i);
			}

			border = GenerateUtils.GetNewBorder("Последовательность выполнения заданий на маршруте");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).TextAlignment = TextAlignment.Left;

			border = GenerateUtils.GetNewBorder("Проезд регулируемого перекрестка");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 1);

			border = GenerateUtils.GetNewBorder("Проезд нерегулируемого перекрестка");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 2);

			border = GenerateUtils.GetNewBorder("Проезд пешеходных переходов");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 3);

			border = GenerateUtils.GetNewBorder("Движ. через железнодорожный переезд");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 4);

			border = GenerateUtils.GetNewBorder("Объезд препятствий");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 2);
			Grid.SetColumn(border, 5);

			border = GenerateUtils.GetNewBorder("Количество ошибок");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 3);
			Grid.SetColumn(border, 0);
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;

			// Error-count cells use the full Russian words here, unlike the shortened labels in
			// Stage I, because the five columns are wider.
			for (int i = 1; i < 6; i++)
			{
				border = GenerateUtils.GetNewBorder("Грубые-\nСредние-\nМелкие-");
				((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;
				fullGrid.Children.Add(border);
				Grid.SetRow(border, 3);
				Grid.SetColumn(border, i);
			}

			border = GenerateUtils.GetNewBorder("Штрафные баллы");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 4);
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;

			for (int i = 1; i < 6; i++)
			{
				border = GenerateUtils.GetNewBorder("");
				fullGrid.Children.Add(border);
				Grid.SetRow(border, 4);
				Grid.SetColumn(border, i);
			}

			border = GenerateUtils.GetNewBorder("Оценка экзаменатора (вып./не вып.)");
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).Margin = new Thickness(2, 0, 0, 0);
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 5);
			((TextBlock)GenerateUtils.FindChildByName(border, "text")).HorizontalAlignment = HorizontalAlignment.Left;

			for (int i = 1; i < 6; i++)
			{
				border = GenerateUtils.GetNewBorder("");
				fullGrid.Children.Add(border);
				Grid.SetRow(border, 5);
				Grid.SetColumn(border, i);
			}

			border = GenerateUtils.GetNewBorder("");
			fullGrid.Children.Add(border);
			Grid.SetRow(border, 6);
			// A span of 12 exceeds the six columns and is clamped by Grid, so the grade row covers
			// the full width.
			Grid.SetColumnSpan(border, 12);
			// Null entry again, so the Stage II final grade is left blank.
			AddFinalGrade(border, null);
			return fullGrid;
		}
	}
}
