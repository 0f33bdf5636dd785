/*
 * Builds a student's exam results as one bordered grid per testing number, stacked in an outer
 * Grid, and also fills a shared SessionData summary. ExecuteReport first calls CreateSessionData.
 * Then, for each distinct testing number in ascending order, it lays out a numbered header row, an
 * answer row for regular questions, a pass/fail cell and one extra row per bonus question group.
 * All cells go through the ReportBase helpers, so each attempt's ReportTable is collected in
 * ReportTables before a fresh table starts. Answer cells carry their ExamStudent in Tag and open a
 * question preview when clicked.
 */
using Common;
using NetExam.Controls.Lessons;
using NetExam.DataAccess.DB.Entities;
using NetExam.DataAccess.DB.Filter;
using NetExam.DataAccess.Repositories;
using NetExam.DataAccess.Repositories.Impl;
using NetExam.Forms;
using NetExam.Properties;
using NetExam_Service;
using SharedNetExam;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NetExam.Reports
{
	public class StudentReport : ReportBase
	{
		/// <summary>
		/// Static, so every instance shares it and the most recent CreateSessionData call wins.
		/// </summary>
		protected static SessionData m_sessionData;
		private const double m_borderWidth = 0.75;

		public static string Block1Color { get { return "B2BF91"; } }
		public static string Block2Color { get { return "9F779C"; } }
		public static string Block3Color { get { return "D8CB7C"; } }
		public static string Block4Color { get { return "7B9BB2"; } }

		/// <summary>
		/// Splits the parsed integer's bytes as BitConverter returns them, taking values[3] as
		/// alpha and values[0] as blue, which assumes little-endian byte order.
		/// </summary>
		Color StrToColor(string str)
		{
			int value = int.Parse(str, NumberStyles.HexNumber);
			var values = BitConverter.GetBytes(value);
			return Color.FromArgb(values[3], values[2], values[1], values[0]);
		}

		public Student Student { get; set; }
		public Exam Exam { get; set; }
		/// <summary>
		/// Turns zero-based comma-separated answer numbers into one-based ones, e.g. "0,2" becomes
		/// "1,3". Null or empty gives an empty string, and a non-numeric part makes int.Parse
		/// throw.
		/// </summary>
		public string Inc(string str)
		{
			if (string.IsNullOrEmpty(str))
				return string.Empty;
			return string.Join(",", str.Split(',').ToList().Select(s => (int.Parse(s) + 1).ToString()).ToArray());
		}

		public List<ReportTable> ReportTables { get; protected set; }
		public override Panel ExecuteReport()
		{
			CreateSessionData();
			ReportTables = new List<ReportTable>();
			Grid ret = new Grid();
			// The student's rows for this exam, which may span several testing numbers; each
			// distinct testing number gets its own grid.
			var ticks = Student.ExamStudents.Where(s => s.Exam.id == Exam.id);
			foreach (var testingNum in ticks.Select(s => s.testing_num).Distinct().OrderBy(t => t))
			{
				ret.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
				Grid bodyGrid = new Grid() { Margin = new Thickness(10) };
				CreateTitleSplitter(bodyGrid, 0, 0, Language.Instance.Get("StudentReport.Bilet", "Билет"), Language.Instance.Get("StudentReport.NumberQuestion", "№ вопроса"), new Thickness(0.5));
				var isDopog = IsDopog();
				List<ExamStudent> oneExamStudents = ticks.Where(s => s.testing_num == testingNum).ToList();				
				// Resolved once per attempt so ordering and bonus grouping can look up
				// OriginalNum, TicketGroupId and TicketName by row id.
				var resolvedQuestions = oneExamStudents.ToDictionary(s => s.id, s => NetExam.DB.Database.ResolveExamStudentQuestion(s));
				int questionsCount = oneExamStudents.Count(s => !s.isBonus);
				for (int i = 1; i <= questionsCount; i++)
				{
					Label numLabel = addStringToGrid(bodyGrid, 0, i, i.ToString(), new Thickness(0.5));
					var num = i;
					// Header numbers are colored in blocks of five: 1-5 Block1, 6-10 Block2, 11-15
					// Block4, 16-20 Block3, and black past 20. The supervisor methodologies use
					// black throughout.
					var color =
						isDopog ? "000000"
						: num <= 5 ? Block1Color : num <= 10 ? Block2Color : num <= 15 ? Block4Color : num <= 20 ? Block3Color : "000000";
					numLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + color));
				}
				// Guarantees the header and answer rows and one column per question plus the title
				// and result columns, e.g. 20 questions give 22 columns.
				while (bodyGrid.RowDefinitions.Count < 2)
					bodyGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
				while (bodyGrid.ColumnDefinitions.Count < questionsCount + 2)
					bodyGrid.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 25 });
				addStringToGrid(bodyGrid, 0, questionsCount + 1, Language.Instance.Get("StudentReport.Result", "Результат"), new Thickness(0.5));
				bodyGrid.ColumnDefinitions[questionsCount + 1].Width = new GridLength(75);
				bodyGrid.RowDefinitions[0].Height = new GridLength(50);
				bodyGrid.ColumnDefinitions[0].Width = new GridLength(144);
				var tickName = Lesson.ExtractTicketName(Exam, Student, testingNum, (e_test_procedures)Exam.metodik);
				// Outside the supervisor methodologies, the ticket name is read as at least four
				// space-separated parts. Each part is drawn in its block color in the same order
				// as the header numbers.
				var blocks = tickName.Split(' ');
				var ticketLabel = addStringToGrid(bodyGrid, 1, 0, tickName, new Thickness(0.5));
				ticketLabel.HorizontalAlignment = HorizontalAlignment.Center;
				if (!isDopog)
				{
					var tx = new StackPanel() { Orientation = Orientation.Horizontal };
					tx.Children.Add(new TextBlock()
					{
						Text = blocks[0],
						Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block1Color)),
						Margin = new Thickness(2, 0, 0, 0)
					});
					tx.Children.Add(new TextBlock()
					{
						Text = blocks[1],
						Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block2Color)),
						Margin = new Thickness(2, 0, 0, 0)
					});
					tx.Children.Add(new TextBlock()
					{
						Text = blocks[2],
						Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block4Color)),
						Margin = new Thickness(2, 0, 0, 0)
					});
					tx.Children.Add(new TextBlock()
					{
						Text = blocks[3],
						Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block3Color)),
						Margin = new Thickness(2, 0, 0, 0)
					});
					ticketLabel.Content = tx;
				}
				int col = 1;
				// Answers fill columns from 1 in OriginalNum order, lining up with the numbered
				// header cells; they are green when correct and red otherwise.
				foreach (var item in oneExamStudents.Where(s => !s.isBonus).OrderBy(s => resolvedQuestions[s.id].OriginalNum))
				{
					Label label;
					if (item.isCorrect)
						label = addStringToGrid(bodyGrid, 1, col, Inc(item.answerNumber), new Thickness(0.5), Brushes.Green);
					else
						label = addStringToGrid(bodyGrid, 1, col, Inc(item.answerNumber), new Thickness(0.5), Brushes.Red);
					label.Cursor = Cursors.Hand;
					label.Tag = item;
					label.MouseDown += new MouseButtonEventHandler(label_MouseDown);
					col++;
				}
				var Correct = Lesson.ExamIsCorrect(Exam, Student, testingNum);
				var results = addStringToGrid(bodyGrid, 1, questionsCount + 1, Correct ? Language.Instance.Get("StudentReport.Make", "Сдал") : Language.Instance.Get("StudentReport.Unmake", "Не сдал"), new Thickness(0.5));
				results.Foreground = Correct ? Brushes.Green : Brushes.Red;
				// results.Parent is the ContentControl and its Parent is the Border placed in the
				// grid. Spanning five rows lets the result cell cover the answer row and the bonus
				// rows added below it.
				Grid.SetRowSpan((((results.Parent as FrameworkElement).Parent) as FrameworkElement), 5);

				// One extra row per TicketGroupId among the bonus answers; the group's lowest
				// OriginalNum supplies the row's name and color.
				foreach (var bonusGroup in oneExamStudents.Where(s => s.isBonus).Select(s => resolvedQuestions[s.id]).GroupBy(q => q.TicketGroupId).ToList())
				{
					bodyGrid.RowDefinitions.Add(new RowDefinition());
					var bonusQuestion = bonusGroup.OrderBy(q => q.OriginalNum).First();
					var bonusQuestionName = string.IsNullOrEmpty(bonusQuestion.TicketName) ? Language.Instance.Get("StudentReport.AdditionalBlock", "Дополнительный блок") : bonusQuestion.TicketName;
					var bonusNameLabel = addStringToGrid(bodyGrid, bodyGrid.RowDefinitions.Count - 1, 0, bonusQuestionName, new Thickness(0.5));
					var origNum = bonusQuestion.OriginalNum;
					// OriginalNum is treated as zero-based here: 0-4 gets Block1 to match header
					// numbers 1-5, and 7 gets Block2. A value of 20 or more keeps the default
					// color.
					if (origNum < 5)
						bonusNameLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block1Color));
					else if (origNum < 10)
						bonusNameLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block2Color));
					else if (origNum < 15)
						bonusNameLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block4Color));
					else if (origNum < 20)
						bonusNameLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + Block3Color));
					// Always writes twenty cells. The answer whose OriginalNum is i goes in column
					// i+1, and an empty bordered cell fills any gap in the group.
					for (int i = 0; i < 20; i++)
					{
						var question = bonusGroup.FirstOrDefault(q => q.OriginalNum == i);
						var bonusStudent = question?.ExamStudent;
						if (bonusStudent == null)
						{
							addStringToGrid(bodyGrid, bodyGrid.RowDefinitions.Count - 1, i + 1, string.Empty, new Thickness(0.5));
						}
						else
						{
							// bonusNameLabel is reused to hold the answer label, so the click
							// setup below applies to the answer cell, not the name cell.
							if (bonusStudent.isCorrect)
								bonusNameLabel = addStringToGrid(bodyGrid, bodyGrid.RowDefinitions.Count - 1, i + 1, Inc(bonusStudent.answerNumber), new Thickness(0.5), Brushes.Green);
							else
								bonusNameLabel = addStringToGrid(bodyGrid, bodyGrid.RowDefinitions.Count - 1, i + 1, Inc(bonusStudent.answerNumber), new Thickness(0.5), Brushes.Red);
							bonusNameLabel.Cursor = Cursors.Hand;
							bonusNameLabel.Tag = bonusStudent;
							bonusNameLabel.MouseDown += new MouseButtonEventHandler(label_MouseDown);
						}
					}
				}

				ret.Children.Add(bodyGrid);
				// Stores this attempt's table and starts a fresh one, so the next attempt's cells
				// are not written over it.
				ReportTables.Add(LastReportTable);
				LastReportTable = new ReportTable();
				// Places the grid in the outer row added at the start of this iteration.
				Grid.SetRow(bodyGrid, ret.RowDefinitions.Count - 1);
			}
			return ret;
		}

		/// <summary>
		/// Rebuilds the question from the clicked cell's ExamStudent, applies the stored answer
		/// numbers and shows the preview.
		/// </summary>
		private void label_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var studentQuestion = (sender as Label).Tag as ExamStudent;
			var question = NetExam.DB.Database.ResolveQuestionContract(studentQuestion);
			NetExam.DB.Database.ApplyUserAnswers(question, studentQuestion.answerNumber);
			PreviewQuestion.PreviewQuestionShow(question);
		}
		/// <summary>
		/// Summarizes only the lowest testing number, and FirstOrDefault gives the type's default
		/// when there are no rows. Answers are stored as recorded, without Inc.
		/// </summary>
		public void CreateSessionData()
		{
			m_sessionData = new SessionData();
			m_sessionData.Group = Student.Group.name;
			m_sessionData.Job = Student.jobPlace ?? "";
			m_sessionData.Name = Student.FullName;
			m_sessionData.Date = Exam.dt.ToShortDateString() + " " + Exam.dt.ToShortTimeString();
			var ticks = Student.ExamStudents.Where(s => s.Exam.id == Exam.id).ToList();
			var testingNum = ticks.Select(s => s.testing_num).Distinct().OrderBy(t => t).ToList().FirstOrDefault();
			m_sessionData.Tickets = Lesson.ExtractTicketName(Exam, Student, testingNum, (e_test_procedures)Exam.metodik);
			m_sessionData.Result = Lesson.ExamIsCorrect(Exam, Student, testingNum);
			var resolvedQuestions = ticks.ToDictionary(s => s.id, s => NetExam.DB.Database.ResolveExamStudentQuestion(s));
			foreach (var q in Student.ExamStudents.Where(s => s.Exam.id == Exam.id
				&& s.testing_num == testingNum && !s.isBonus).OrderBy(s=>resolvedQuestions[s.id].OriginalNum)
)
			{
				m_sessionData.Questions.Add(new SessionData.Question()
				{
					YouAnswer = q.answerNumber,
					IsCorrect = q.isCorrect
				});

			}
			var isDopog = IsDopog();
			m_sessionData.IsDopog = isDopog;
			// The supervisor methodologies get a fixed localized category; otherwise the category
			// is looked up by the student's category_type.
			m_sessionData.Category = isDopog ? Language.Instance.Get("PrintStudentForm.DOPOG_SHORT_M", "Опасные грузы")
				: NetExam.DB.Database.StudentCategories[Student.category_type];
			m_sessionData.Methodology = Exam.TestProcedureName;
		}
		/// <summary>
		/// True for the four supervisor methodologies, which switch the report to black numbering,
		/// an undivided ticket name and the fixed category.
		/// </summary>
		public bool IsDopog()
		{
			return Exam.metodik == (int)SharedNetExam.e_test_procedures.supervisor_1 || Exam.metodik == (int)SharedNetExam.e_test_procedures.supervisor_2 ||
					Exam.metodik == (int)e_test_procedures.supervisor_3 || Exam.metodik == (int)e_test_procedures.supervisor_4;
		}
	}
}
