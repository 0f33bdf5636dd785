/*
 * Builds a multi-page printable exam protocol as WPF fixed pages. The constructor lays out every
 * page once, and AppendToDocument later adds them to a FixedDocument. The first page starts with a
 * header block holding the title, the exam date, the workplace line and a caption, followed by the
 * column header table. Each archive entry of each exam then becomes one numbered row. Rows are
 * measured as they are created, and a new page with a shorter title and a repeated column header
 * starts when the running height reaches the limit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Localization;
using Utils = Dorleria.NetExam.Common.Language;
using LocalizationService = Dorleria.Toolkit.WPF.Localization.LocalizationService;

namespace Dorleria.NetExam.Templates
{
	class DocumentExamProtocolCard : DocumentTemplate
	{
		#region Constructors

		public DocumentExamProtocolCard(ExamArchiveEntry examArchive, IEnumerable<Exam> examsArchives, Exam currentExam)
		{
			// Field initializers, including the service lookups, run before this line, so
			// GetStudentRow can use those services while the pages are built.
			mPages = GenerateProtokol(examArchive, examsArchives, currentExam);
		}

		#endregion

		#region Overrides

		public override void AppendToDocument(FixedDocument doc)
		{
			// Pages keep the order in which GenerateProtokol created them.
			foreach (var page in mPages)
			{
				doc.Pages.Add(page);
			}
		}

		public List<PageContent> GenerateProtokol(ExamArchiveEntry examArchive, IEnumerable<Exam> examsArchives, Exam currentExam)
		{
			var result = new List<PageContent>();

			var tableInfo = new Grid();
			// Eight auto-height rows are created but only rows 0 to 4 receive content; the fixed
			// Height of 235 set next is what the page-height count uses.
			while (tableInfo.RowDefinitions.Count < 8) {
				var row = new RowDefinition {Height = GridLength.Auto};
				tableInfo.RowDefinitions.Add(row);
			}

			tableInfo.Height = 235;
			// The title gets no Grid.SetRow call, so it sits in row 0.
			var text = ProtocolName(true);
			tableInfo.Children.Add(text);
			// The date shows the day in quotes, the month name from MonthName, then the year
			// followed by "г.".
			text = GenerateUtils.GetTextBlock($"\"{currentExam.Dt.Day}\" {MonthName(currentExam.Dt.Month)} {currentExam.Dt.Year} г.");
			text.FontSize = 14;
			tableInfo.Children.Add(text);
			text.VerticalAlignment = VerticalAlignment.Top;

			Grid.SetRow(text, 1);
			// A leading newline pushes the workplace name down, and the 0.5 bottom edge is the
			// only visible border, acting as an underline. Long names are trimmed with an
			// ellipsis.
			var supervisorOrg = GenerateUtils.GetNewBorder("\n" + examArchive.Workplace);
			supervisorOrg.BorderThickness = new Thickness(0,0,0,0.5);
			((TextBlock)supervisorOrg.Child).FontSize = 11;
			((TextBlock)supervisorOrg.Child).TextTrimming = TextTrimming.CharacterEllipsis;
			tableInfo.Children.Add(supervisorOrg);
			Grid.SetRow(supervisorOrg, 2);

			text = GenerateUtils.GetTextBlock(Utils.Instance.Get("PrintForm.ReportInspectionOrg", "(наименование подразделения Госавтоинспекции)"));
			text.VerticalAlignment = VerticalAlignment.Top;
			text.FontSize = 11;
			tableInfo.Children.Add(text);
			Grid.SetRow(text, 3);
			// Two blank lines form a spacer row before the column header.
			text = GenerateUtils.GetTextBlock("\n\n");
			text.VerticalAlignment = VerticalAlignment.Top;
			text.FontSize = 11;
			tableInfo.Children.Add(text);
			Grid.SetRow(text, 4);

			var stackedPanel = new StackPanel { Orientation = Orientation.Vertical };
			stackedPanel.Children.Add(tableInfo);
			stackedPanel.Children.Add(GetTitle());

			// The first page holds the header block, then the column header. It is placed 20 from
			// the top and at the same left offset used for every later page.
			PageContent page = new PageContent { Child = new FixedPage() };
			page.Child.Children.Add(stackedPanel);
			FixedPage.SetTop(stackedPanel, 20);
			FixedPage.SetLeft(stackedPanel, 75.5905511811024);
			result.Add(page);

			int counter = 1;
			// Running height of the current page, starting at 235 + 160 - 50 = 345.
			double totalh = tableInfo.Height + GetTitle().Height - 50;

			// Entries are taken exam by exam in the order of examsArchives, and counter keeps
			// numbering continuously across exams and pages.
			foreach (var entries in examsArchives.Select(x => x.ArchiveEntries.ToList()).ToList())
			{
				foreach (var row in entries)
				{
					var rowTable = GetStudentRow(counter, row);
					// Measuring with unbounded space yields the row's natural height in
					// DesiredSize before the row is placed on any page.
					rowTable.Measure(new Size(double.MaxValue, double.MaxValue));
					totalh += rowTable.DesiredSize.Height;

					// The height already includes this row, so a row that would reach 950 opens a
					// new page and becomes its first row. Example: at totalh 900 a 60-high row
					// gives 960, so a page starts and totalh becomes 160 + 20 + 60 = 240.
					if (totalh >= 950)
					{
						// Continuation pages have no header block and use the shorter title from
						// ProtocolName(false).
						stackedPanel = new StackPanel { Orientation = Orientation.Vertical };
						// заголовок
						stackedPanel.Children.Add(ProtocolName(false));
						// шапка
						stackedPanel.Children.Add(GetTitle());

						page = new PageContent { Child = new FixedPage() };
						page.Child.Children.Add(stackedPanel);
						FixedPage.SetTop(stackedPanel, 20);
						FixedPage.SetLeft(stackedPanel, 75.5905511811024);
						result.Add(page);

						// текущая высота 20 (від верха) + шапка + первая строка
						totalh = GetTitle().Height + 20 + rowTable.DesiredSize.Height;
					}

					// строка со студентом
					stackedPanel.Children.Add(rowTable);

					// перейдем к следующему студенту :)
					counter++;
				}
			}
			// The footer goes into whichever panel is current, so it follows the last row on the
			// last page; its height is not added to totalh.
			var footer = GetFooterInspector(examArchive, true);
			footer.Margin = new Thickness(0, 40, 0, 0);
			stackedPanel.Children.Add(footer);

			return result;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Filled once by the constructor and read by AppendToDocument.
		/// </summary>
		private readonly List<PageContent> mPages;

		private TextBlock ProtocolName(bool isFirst)
		{
			// The first-page title is pushed down by seven newlines inside its grid row.
			// Continuation titles have no leading newlines and one trailing newline that separates
			// them from the column header.
			var line = isFirst ? "\n\n\n\n\n\n\n" : "";
			var lastLine = isFirst ? "" : "\n";
			var result = GenerateUtils.GetTextBlock(line + Utils.Instance.Get("DocumentExamProtocolCard.ReportProtocol", "ПРОТОКОЛ ПРОВЕДЕНИЯ ЭКЗАМЕНОВ N ____") + lastLine);
			result.FontSize = 14;
			return result;
		}

		/// <summary>
		/// Both services are resolved from the Catel service locator when the card is created, and
		/// only GetStudentRow uses them.
		/// </summary>
		private readonly IStudentCategoryService _studentCategoryService = ServiceLocator.Default.ResolveType<IStudentCategoryService>();
		private readonly IExamService _examService = ServiceLocator.Default.ResolveType<IExamService>();

		/// <summary>
		/// Widths of the eight columns, totalling 701. GetTitle and GetStudentRow both use this
		/// list, so header cells and row cells line up.
		/// </summary>
		private readonly List<int> _collumnWidth = new List<int> { 27, 142, 72, 142, 106, 53, 106, 53 };

		private FrameworkElement GetTitle()
		{		
			var table = new Grid();
			while (table.ColumnDefinitions.Count < _collumnWidth.Count) table.ColumnDefinitions.Add(new ColumnDefinition());
			// Two heading rows of 65 and a numbering row of 30; the table Height of 160 equals
			// their sum and is what GenerateProtokol counts as header height.
			while (table.RowDefinitions.Count < 3) {
				var row = new RowDefinition { Height = new GridLength(65) };
				table.RowDefinitions.Add(row);
			}
			table.RowDefinitions[2].Height = new GridLength(30);
			table.Height = 160;

			// The first four headings span rows 0 and 1. The theory and practical headings each
			// span two columns in row 0, over an attempt/examiner sub-heading and a result
			// sub-heading in row 1.
			var border = GenerateUtils.GetNewBorder(Utils.Instance.Get("DocumentInitialSkillPracticeCard.SubParamNo", "N п/п"));
				table.Children.Add(border);
				Grid.SetRowSpan(border, 2);
			border = GenerateUtils.GetNewBorder(Utils.Instance.Get("PrintForm.ReportFioStudentAndBirsdayNew", "Фамилия, Имя, Очество (при наличии), дата рождения"));
				table.Children.Add(border);
				Grid.SetColumn(border, 1);
				Grid.SetRowSpan(border, 2);
			border = GenerateUtils.GetNewBorder(Utils.Instance.Get("PrintForm.ReportCategoryTSStudentNew", "Категория или подкатегория транспортного средства (тип трансмиссии)"));
				table.Children.Add(border);
				Grid.SetColumn(border, 2);
				Grid.SetRowSpan(border, 2);
			border = GenerateUtils.GetNewBorder(Utils.Instance.Get("DocumentExamProtocolCard.ReportEducationOrg", "Документ о квалификации или иностранное водительское удостоверение"));
				table.Children.Add(border);
				Grid.SetColumn(border, 3);
				Grid.SetRowSpan(border, 2);
			border = GenerateUtils.GetNewBorder(Utils.Instance.Get("DocumentExamProtocolCard.ReportTheory", "Теоретический экзамен"));
				table.Children.Add(border);
				Grid.SetColumn(border, 4);
				Grid.SetRow(border, 0);
				Grid.SetColumnSpan(border, 2);
			border = GenerateUtils.GetNewBorder(Utils.Instance.Get("PrintForm.ReportFirstOrSecondAttemptNumber", "первично или повторно, N попытки, инициалы, фамилия экзаменатора"));
				table.Children.Add(border);
				Grid.SetColumn(border, 4);
				Grid.SetRow(border, 1);
			border = GenerateUtils.GetNewBorder(Utils.Instance.Get("PrintForm.ReportDoneOr", "сдал,") + "\n" + Utils.Instance.Get("PrintForm.ReportUndone", "не сдал"));
				table.Children.Add(border);
				Grid.SetColumn(border, 5);
				Grid.SetRow(border, 1);
			border = GenerateUtils.GetNewBorder(Utils.Instance.Get("PrintForm.ReportPraktik.First.New", "Практический экзамен"));
				table.Children.Add(border);
				Grid.SetColumn(border, 6);
				Grid.SetRow(border, 0);
				Grid.SetColumnSpan(border, 2);
			border = GenerateUtils.GetNewBorder(Utils.Instance.Get("PrintForm.ReportFirstOrSecondAttemptNumber", "первично или повторно, N попытки, инициалы, фамилия экзаменатора"));
				table.Children.Add(border);
				Grid.SetColumn(border, 6);
				Grid.SetRow(border, 1);
			border = GenerateUtils.GetNewBorder(Utils.Instance.Get("PrintForm.ReportDoneOr", "сдал,") + "\n" + Utils.Instance.Get("PrintForm.ReportUndone", "не сдал"));
				table.Children.Add(border);
				Grid.SetColumn(border, 7);
				Grid.SetRow(border, 1);

			// Row 2 numbers the columns 1 to 8, one cell per width entry.
			for (int i=1; i<=_collumnWidth.Count; i++)
			{
				border = GenerateUtils.GetNewBorder(i.ToString());
				table.Children.Add(border);
				Grid.SetColumn(border, i - 1);
				Grid.SetRow(border, 2);
			}

			for (int i = 0; i < _collumnWidth.Count; i++)
				table.ColumnDefinitions[i].Width = new GridLength(_collumnWidth[i]);

			return table;
		}

		/// <summary>
		/// Rows have no fixed height, so GenerateProtokol measures each one to decide page breaks.
		/// </summary>
		private Grid GetStudentRow(int index, ExamArchiveEntry examArchive)
		{
			var table = new Grid();
			while (table.ColumnDefinitions.Count < _collumnWidth.Count) table.ColumnDefinitions.Add(new ColumnDefinition());

			// The sequence number is formatted with the invariant culture rather than the current
			// one.
			var border = GenerateUtils.GetNewBorder(index.ToString(CultureInfo.InvariantCulture));
				table.Children.Add(border);
				Grid.SetColumn(border, 0);

			for (int i = 0; i < _collumnWidth.Count; i++) 
				table.ColumnDefinitions[i].Width = new GridLength(_collumnWidth[i]);

			// Birthday uses the current culture's short date pattern.
			border = GenerateUtils.GetNewBorder(examArchive.StudentDisplayName + " " + examArchive.Birthday.ToShortDateString());
				((TextBlock)border.Child).TextAlignment = TextAlignment.Left;
				((TextBlock)border.Child).Margin = new Thickness(5);
				table.Children.Add(border);
				Grid.SetColumn(border, 1);
			// First throws InvalidOperationException when no category key equals the entry's
			// VehicleCategory, which stops the whole protocol from being built.
			border = GenerateUtils.GetNewBorder(_studentCategoryService.GetStudentCategories().First(e => e.Key == examArchive.VehicleCategory).Value);
				table.Children.Add(border);
				Grid.SetColumn(border, 2);

			string licText;
			if (string.IsNullOrEmpty(licText = examArchive.SchoolLic) || licText.Trim() == ";") licText = string.Empty;
			if (!string.IsNullOrEmpty(licText))
			{
				var parts = examArchive.SchoolLic.Split(new[]{";"}, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 2) licText = $"{Utils.Instance.Get("PrintForm.Lic", "Лиц:")} {parts[0]} № {parts[1]}";
			}
			border = GenerateUtils.GetNewBorder("");
				table.Children.Add(border);
				Grid.SetColumn(border, 3);

			// An AttemptNumber above 1 prints the repeat label; 1 or lower prints the
			// first-attempt label.
			string attempt = examArchive.AttemptNumber > 1 ?
				Utils.Instance.Get("PrintForm.Second", "повторно") :
				Utils.Instance.Get("PrintForm.First", "первично");
			string inspectorFio = examArchive.InspectorDisplayName;

			// A blank line separates the attempt label from the examiner's name inside column 4.
			border = GenerateUtils.GetNewBorder(attempt + "\n\n" + inspectorFio);
				table.Children.Add(border);
				Grid.SetColumn(border, 4);

			// The pass or fail text comes from IExamService.ExamIsCorrect for this entry's exam
			// and student.
			border = GenerateUtils.GetNewBorder(_examService.ExamIsCorrect(examArchive.Exam, examArchive.Student, 1) ?
				Utils.Instance.Get("PrintForm.Make", "Cдал") :
				Utils.Instance.Get("PrintForm.ReportUnDone", "Не сдал"));
				table.Children.Add(border);
				Grid.SetColumn(border, 5);

			// The practical-exam columns 6 and 7 stay blank in every row.
			border = GenerateUtils.GetNewBorder("");
				table.Children.Add(border);
				Grid.SetColumn(border, 6);
			border = GenerateUtils.GetNewBorder("");
				table.Children.Add(border);
				Grid.SetColumn(border, 7);

			return table;
		}

		string MonthName(int index)
		{
			// Returns the localized month name for 1 to 12, with Russian genitive fallbacks that
			// fit after a day number; any other value gives an empty string.
			switch (index)
			{
				case 1:  return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth1", "января");
				case 2:  return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth2", "февраля");
				case 3:  return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth3", "марта");
				case 4:  return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth4", "апреля");
				case 5:  return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth5", "мая");
				case 6:  return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth6", "июня");
				case 7:  return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth7", "июля");
				case 8:  return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth8", "августа");
				case 9:  return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth9", "сентября");
				case 10: return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth10", "октября");
				case 11: return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth11", "ноября");
				case 12: return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth12", "декабря");
				default: return "";
			}
		}

		#endregion
	}
}
