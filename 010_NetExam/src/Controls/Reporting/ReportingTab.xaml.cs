/*
 * Builds one combined table for the selected exam out of per-student reports. The first student's
 * report grid becomes the table with all its rows. Each later student adds only its row-1 cells,
 * which are moved into the table as a new row. Each added row then gets the student's name, and
 * its last cell gets reset layout.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Catel.IoC;
using Dorleria.NetExam.Reports;
using Dorleria.NetExam.ViewModels;

namespace Dorleria.NetExam.Controls.Reporting
{
	/// <summary>
	/// Interaction logic for ReportingTab.xaml
	/// </summary>
	public partial class ReportingTab : UserControl
	{
		public ReportingTab()
		{
			this.DataContext = ServiceLocator.Default.ResolveType<ReportingTabViewModel>();
			InitializeComponent();
		}

		private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			CreateReport();
		}

		private void CreateReport()
		{
			var vm = DataContext as ReportingTabViewModel;
			if (vm is null)
			{
				throw new ArgumentException();
			}
			// Clearing first keeps repeated clicks from stacking old reports.
			GridReport.Children.Clear();
			Grid totalGrid = null;
			// A null ticket matches every ticket, and Distinct collapses students with several
			// matching exam entries.
			var allStudents = vm.SelectedExam.ExamStudents
				.Where(item => (vm.SelectedTicket == null || item.Question.Ticket.Name == vm.SelectedTicket.Name) &&
					vm.TestTypeSelector.SelectedTicketCategory.StudentCategories.Select(s => s.Id).Contains(item.Student.CategoryType))
				.Select(es => es.Student).Distinct();
			foreach (var student in allStudents)
			{
				if (vm.SelectedTicket != null && student.ExamStudents.All(es => es.Question.Ticket.Name != vm.SelectedTicket.Name))
				{
					continue;
				}
				var studentReportGrid = new StudentReport(vm.SelectedExam, student).ExecuteReport(false, GridReport,
					true, vm.TestTypeSelector.SelectedTestType.Name, vm.SelectedTicket == null ? "" : vm.SelectedTicket.Name);
				if (studentReportGrid is null || studentReportGrid.Children is null || studentReportGrid.Children.Count == 0)
				{
					continue;
				}
				if (!(studentReportGrid.Children[0] is Grid grid))
				{
					continue;
				}
				// The grid is detached first because a WPF element may have only one parent.
				studentReportGrid.Children.Remove(grid);
				var cellItems = grid.Children.OfType<UIElement>().Where(cellItem => Grid.GetRow(cellItem) == 1).ToList();
				if (totalGrid is null)
				{
					GridReport.Children.Add(grid);
					totalGrid = grid;
					// The first and last columns keep their widths, so with six columns, columns 1
					// to 4 become 50 wide.
					for (var i = 1; i < totalGrid.ColumnDefinitions.Count - 1; i++)
					{
						totalGrid.ColumnDefinitions[i].Width = new System.Windows.GridLength(50);
					}
				}
				else
				{
					var rowDefinition = grid.RowDefinitions[1];
					grid.RowDefinitions.Remove(rowDefinition);
					// Appended rows take the next index: a table with two rows receives this row
					// as index 2, and each cell's column comes from its position in the list.
					var newRowIndex = totalGrid.RowDefinitions.Count;
					totalGrid.RowDefinitions.Add(rowDefinition);
					for (var i = 0; i < cellItems.Count; i++)
					{
						var item = cellItems[i];
						grid.Children.Remove(item);
						Grid.SetRow(item, newRowIndex);
						Grid.SetColumn(item, i);
						totalGrid.Children.Add(item);
					}
				}
				// This relies on the first row-1 cell wrapping the name label in a Border and a
				// ContentControl.
				var studentNameLabel = ((cellItems[0] as Border).Child as ContentControl).Content as Label;
				studentNameLabel.Content = student.Name;
				studentNameLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
				var totalCellBorder = cellItems.Last() as Border;
				totalCellBorder.Margin = new System.Windows.Thickness(0);
				Grid.SetRowSpan(totalCellBorder, 1);
			}
		}
	}
}
