/*
 * Shows an archive of inspector-run exams that have candidates, newest first, and lists the
 * candidates of the chosen exam for printing. Every filter change goes through filter, which
 * rebuilds the exam list, applies the "my exams" checkbox and the name search, then refreshes the
 * candidate list through the selection handler. Currect stays null until a page finishes its
 * constructor.
 */
using NetExam.DataAccess.DB.Entities;
using NetExam.DB;
using NetExam.Forms;
using NetExam.Service;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NetExam.Controls.Inspector
{
	public partial class ArchivePage : Page
	{
		#region static fields
		//Текущая страница
		private static ArchivePage thisPage;
		public static ArchivePage Currect
		{
			get { return thisPage; }
		}
		#endregion

		public ArchivePage()
		{
			// Resources are added before InitializeComponent so they exist when the markup is
			// loaded.
			Resources.Add("ArchivePage.ExamDateTime", Common.Language.Instance.Get("ArchivePage.ExamDateTime", "Дата и время экзамена:"));
			Resources.Add("ArchivePage.InspectorFio", Common.Language.Instance.Get("ArchivePage.InspectorFio", "ФИО экзаменатора:"));
			InitializeComponent();
			txFilterExam.Text = Common.Language.Instance.Get("ArchivePage.FilterExam", "Фильтр экзаменов");
			chbShowMyOnly.Content = Common.Language.Instance.Get("ArchivePage.ShowMyOnly", "Показывать только мои экзамены");
			BtnClearFilter.Content = Common.Language.Instance.Get("ArchivePage.ClearFilter", "Очистить фильтр");
			txFio.Text = Common.Language.Instance.Get("ArchivePage.Fio", "ФИО кандидата:");
			txAcceptExam.Text = Common.Language.Instance.Get("ArchivePage.AcceptExam", "Проведенные экзамены");
			txStudents.Text = Common.Language.Instance.Get("ArchivePage.Students", "Кандидаты");
			BtnPrint.Content = Common.Language.Instance.Get("ArchivePage.Print", "Печать");

			ReloadData();
			// Set only after loading, so each newly built page replaces the previous one here.
			thisPage = this;
		}

		private IEnumerable<Exam> Exams
		{
			get
			{
				// The query is deferred, so each read of Exams builds a fresh query.
				return Database.Entity.Exam
					.Where(e => e.Instructor.UserType == DataAccess.Types.UserType.Inspector && e.ExamStudents.Any())
					.OrderByDescending(e => e.dt);
			}
		}


		public void ReloadData()
		{
			filter();
		}

		#region Event handlers

		private void BtnPrint_Click(object sender, RoutedEventArgs e)
		{
			var exam = lbExam.SelectedItem as Exam;
			// The candidate is optional and is passed as null when none is selected.
			if (exam != null)
				PrintForm.PrintDialogShow(exam, lbExamStudents.SelectedItem as Student);
			else
				MsgWindow.Show(Common.Language.Instance.Get("ArchivePage.SelectExamForPrint", "Выберите экзамен для печати"), "", MsgWindowType.Informaton);
		}
										
		private void lbExam_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var exam = lbExam.SelectedItem as Exam;
			lbExamStudents.ItemsSource = ExamService.GetExamArchiveStudentList(exam, tbSearchName.Text);
		}

		private void tbSearchName_TextChanged(object sender, TextChangedEventArgs e)
		{
			filter();
		}
		
		protected void filter()
		{
			var exams = Exams;

			if (chbShowMyOnly.IsChecked == true)
				exams = exams.Where(s => s.Instructor.id == Database.CurrentUser.id);
			// Search ignores case through ToUpper, and OrderBy replaces the date order with the
			// first candidate's name.
			if (!string.IsNullOrWhiteSpace(tbSearchName.Text))
				exams = exams.Where(ex => ex.ExamStudents.Any(s => s.Student.FullName.ToUpper().Contains(tbSearchName.Text.ToUpper()))).OrderBy(
					ex => ex.ExamStudents.FirstOrDefault().Student.FullName);

			// ToList runs the query here, once per filter pass.
			lbExam.ItemsSource = exams.ToList();
			// Refreshes the candidate list for the current selection using the current search
			// text.
			lbExam_SelectionChanged(null, null);
		}

		private void BtnClearFilter_Click(object sender, RoutedEventArgs e)
		{
			tbSearchName.Text = string.Empty;
			chbShowMyOnly.IsChecked = false;
			filter();
		}
		
		private void chbShowMyOnly_Click(object sender, RoutedEventArgs e)
		{
			filter();
		}

		#endregion
	}
}
