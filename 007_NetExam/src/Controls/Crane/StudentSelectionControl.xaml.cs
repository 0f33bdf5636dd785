/*
 * Builds a checkable list of students from the lessons in the shared LessonControl.Current whose
 * client exists and has neither Ticket nor Theory set, with one entry per student name. It also
 * keeps a tri-state "check all" box in sync with that list. The list follows lesson additions and
 * removals through LessonControl.Current.CollectionChanged until the control unloads. Two flags
 * stop the header box and the per-student handlers from re-triggering each other.
 */
using Dorleria.NetExam.Infrastructure.Entities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using NetExamService;
using Dorleria.Toolkit.WPF.Extensions;
using Dorleria.Toolkit.WPF.Localization;

namespace NetExam.Controls.Crane
{
	/// <summary>
	/// Interaction logic for StudentSelectionControl.xaml
	/// </summary>
	public partial class StudentSelectionControl : UserControl
	{
		public static readonly DependencyProperty StudentsProperty =
			DependencyProperty.Register("Student", typeof(ObservableCollection<Checkable<Student>>), typeof(StudentSelectionControl));

		public ObservableCollection<Checkable<Student>> Student
		{
			get { return (ObservableCollection<Checkable<Student>>)GetValue(StudentsProperty); }
			set { SetValue(StudentsProperty, value); }
		}

		/// <summary>
		/// Set while the header handlers change every student, so StudentCheckChanged does not
		/// recompute the header once per student in the middle of the loop.
		/// </summary>
		private bool _dontHandleChecked = false;
		/// <summary>
		/// Set while code itself writes the header's state, so the header handlers neither copy
		/// that state onto every student nor reset indeterminate to false.
		/// </summary>
		private bool _dontHandleCheckedAll = false;

		public StudentSelectionControl()
		{
			InitializeComponent();
			// In the designer, skips localization and lesson loading.
			if (!this.IsInDesignMode())
			{
				chbCheckAll.Content = LocalizationService.Instance.GetValueOrDefault("StudentSelectionControl.CheckAll", "Выделить всех");
				InitializeContent();
			}
		}

		private void InitializeContent()
		{
			LessonControl.Current.CollectionChanged += OnLessonControlOnCollectionChanged;

			var current = LessonControl.Current.Lessons.Where(l =>
			{
				NetExamClient exam = l.GetClient();
				return exam != null && l.Student != null && exam.Ticket == null && exam.Theory == null;
			}).Distinct(new StudentNameOfLessonComparer()).Select(l => new Checkable<Student>(l.Student, false));
			Student = new ObservableCollection<Checkable<Student>>();
			// Handlers are attached before the initial fill, so each Add below also updates the
			// header box.
			Student.CollectionChanged += (s, ea) =>
			{
				if (!Student.Any())
				{
					chbCheckAll.IsChecked = false;
					return;
				}
				var stChecked = Student.Any(st => st.IsChecked);
				var stUnchecked = Student.Any(st => !st.IsChecked);
				if (stChecked != stUnchecked)
				{
					if (stChecked)
					{
						chbCheckAll.IsChecked = true;
					}
					else
					{
						chbCheckAll.IsChecked = false;
					}
				}
				else
				{
					// Mixed checks make the header indeterminate. The flag stops
					// chbCheckAll_Indeterminate from turning it back to false.
					_dontHandleCheckedAll = true;
					chbCheckAll.IsChecked = null;
					_dontHandleCheckedAll = false;
				}
			};
			foreach (var student in current)
			{
				student.PropertyChanged += StudentCheckChanged;
				Student.Add(student);
			}
		}

		private void OnLessonControlOnCollectionChanged(object s, NotifyCollectionChangedEventArgs ea)
		{
			switch (ea.Action)
			{
				case NotifyCollectionChangedAction.Add:
					{
						// Only the first new item is read, so a batch Add contributes at most one
						// student.
						if (!(ea.NewItems[0] is Lesson))
							throw new ArgumentException("NewItems must be Lesson");
						Lesson l = (Lesson)ea.NewItems[0];
						var exam = l.GetClient();
						if (l.Student != null && exam != null && exam.Ticket == null && exam.Theory == null)
						{
							Student.Add(new Checkable<Student>(l.Student));
						}
						break;
					}
				case NotifyCollectionChangedAction.Remove:
					{
						var lsn = ea.OldItems[0] as Lesson;
						if (lsn != null)
						{
							// Matches the student by reference. If none matches, Remove(null)
							// finds nothing and the list is unchanged.
							Student.Remove(Student.FirstOrDefault(chbl => chbl.Item == lsn.Student));
						}
						if (!Student.Any())
							chbCheckAll.IsChecked = false;
						break;
					}
			}
		}

		private void StudentCheckChanged(object sender, EventArgs e)
		{
			if (!_dontHandleChecked)
			{
				var stChecked = Student.Any(chbl => chbl.IsChecked);
				var stUnchecked = Student.Any(chbl => !chbl.IsChecked);
				_dontHandleCheckedAll = true;
				// For example, with 3 students and 2 checked, both flags are true and the box
				// becomes indeterminate. When all are checked it becomes true. An empty list also
				// makes it indeterminate, since both flags are false.
				chbCheckAll.IsChecked = stChecked != stUnchecked ? stChecked : (bool?)null;
				_dontHandleCheckedAll = false;
			}
		}

		private void chbCheckAll_Checked(object sender, RoutedEventArgs e)
		{
			_dontHandleChecked = true;
			if (!_dontHandleCheckedAll && Student != null)
			{
				foreach (var st in Student)
				{
					st.IsChecked = true;
				}
			}
			_dontHandleChecked = false;
		}

		private void chbCheckAll_Unchecked(object sender, RoutedEventArgs e)
		{
			_dontHandleChecked = true;
			if (!_dontHandleCheckedAll && Student != null)
			{
				foreach (var st in Student)
				{
					st.IsChecked = false;
				}
			}
			_dontHandleChecked = false;
		}

		/// <summary>
		/// An indeterminate state set outside the guarded paths is forced to false. That raises
		/// Unchecked and clears every student.
		/// </summary>
		private void chbCheckAll_Indeterminate(object sender, RoutedEventArgs e)
		{
			if (!_dontHandleCheckedAll)
				chbCheckAll.IsChecked = false;
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Detaches from the shared event so this control no longer receives lesson changes
			// after unloading.
			if (LessonControl.Current != null)
				LessonControl.Current.CollectionChanged -= OnLessonControlOnCollectionChanged;
		}

		public void UpdateStudentList()
		{
			var StudLst = LessonControl.Current.Lessons.Where(l =>
			{
				NetExamClient exam = l.GetClient();
				return exam != null && l.Student != null && exam.Ticket == null && exam.Theory == null;
			}).Distinct(new StudentNameOfLessonComparer()).Select(l => new Checkable<Student>(l.Student, false));

			// Rebuilds the list from scratch with the same filter as InitializeContent. Every new
			// entry starts unchecked.
			Student.Clear();
			foreach (var student in StudLst)
			{
				student.PropertyChanged += StudentCheckChanged;
				Student.Add(student);
			}
		}
	}

	/// <summary>
	/// Treats lessons as equal when their students' names match under String.Compare. Lessons with
	/// no student or no name count as equal to one another.
	/// </summary>
	internal class StudentNameOfLessonComparer : IEqualityComparer<Lesson>
	{
		public bool Equals(Lesson l1, Lesson l2)
		{
			bool dbNull1 = l1 == null || l1.Student == null || l1.Student.Name == null;
			bool dbNull2 = l2 == null || l2.Student == null || l2.Student.Name == null;
			//if both null
			if (dbNull1 && dbNull2)
				return true;
			if (String.Compare(l1.Student.Name, l2.Student.Name) == 0)
				return true;
			return false;
		}

		public int GetHashCode(Lesson l)
		{
			// Null cases hash to 0, in line with Equals treating them as equal.
			if (l != null && l.Student != null && l.Student.Name != null)
				return l.Student.Name.GetHashCode();
			else
				return 0;
		}
	}
}
