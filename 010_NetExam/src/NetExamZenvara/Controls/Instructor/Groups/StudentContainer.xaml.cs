/*
 * Edits one student record held in DataContext inside an expander, and serves both for adding a
 * new student to the selected group and for editing an existing one. Expanding prepares the
 * record: a fresh Student is created when DataContext is empty, with its ticket category taken
 * from the group and, during a running lesson, from the lesson settings. Saving validates the
 * names, refuses edits while the student sits in another running lesson, handles duplicates,
 * assigns the next code and persists through Database. Deleting either archives or removes the
 * row. The control relies on the shared GroupControl.Current, LessonControl.Current and
 * LessonSettings.Current instances, and refreshes them after changes.
 */
using NetExam.Controls.Lessons;
using NetExam.DataAccess.DB.Entities;
using NetExam.DataAccess.Types;
using NetExam.DB;
using NetExam.Forms;
using NetExam.Service;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NetExam.Controls.Instructor.Groups
{
    /// <summary>
    /// Логика взаимодействия для StudentContainer.xaml
    /// </summary>
    public partial class StudentContainer : UserControl
    {
		public StudentContainer()
		{
			// These three strings go into the control's resources before InitializeComponent,
			// while the remaining texts are set on named elements, which exist only once
			// InitializeComponent has run.
			Resources.Add("StudentContainer.AddStudent", Common.Language.Instance.Get("StudentContainer.AddStudent", "Добавить кандидата"));
			Resources.Add("StudentContainer.ExamSucceed", Common.Language.Instance.Get("StudentContainer.ExamSucceed", "Экзамен сдан"));
			Resources.Add("StudentContainer.ExamFailed", Common.Language.Instance.Get("StudentContainer.ExamFailed", "Экзамен не сдан"));
			InitializeComponent();
			BtnDel.Content = Common.Language.Instance.Get("StudentContainer.Del", "x");
			BtnReport.Content = Common.Language.Instance.Get("StudentContainer.Report", "Отчет");
			txBirthday.Text = Common.Language.Instance.Get("StudentContainer.Birthday", "Дата рождения:");
			txPassportData.Text = Common.Language.Instance.Get("StudentContainer.PassportData", "Паспортные данные");
			txSeria.Text = Common.Language.Instance.Get("StudentContainer.Seria", "Серия:");
			txNumber.Text = Common.Language.Instance.Get("StudentContainer.Number", "Номер:");
			txDate.Text = Common.Language.Instance.Get("StudentContainer.Date", "Дата выдачи:");
			txOrgTitle.Text = Common.Language.Instance.Get("StudentContainer.OrgTitle", "Наименование учреждения, выдавшего документ:");
			txCategoryTS.Text = Common.Language.Instance.Get("StudentContainer.CategoryTS", "Категория ТС:");
			txPersonalNumber.Text = Common.Language.Instance.Get("StudentContainer.PersonalNumber", "Личный номер:");
			BtnSave.Content = Common.Language.Instance.Get("StudentContainer.Save", "Сохранить");
			BtnCancel.Content = Common.Language.Instance.Get("StudentContainer.Cancel", "Отменить");

			// This label reads its text from the EditStudentForm key section rather than from
			// StudentContainer.
			txJobPlace.Text = Common.Language.Instance.Get("EditStudentForm.JobPlace", "Место работы");
		}

		/// <summary>
		/// The expander style follows the delete button: ExpanderStud when the buttons are shown
		/// through ButtonsVisibility, Expander_Fake otherwise; a later change to ButtonsVisibility
		/// does not restyle the expander until Loaded fires again.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var expanderStudent = Application.Current.Resources["ExpanderStud"] as Style;
            var expanderFake = Application.Current.Resources["Expander_Fake"] as Style;

            if (BtnDel.Visibility == Visibility.Visible)
                expanderMain.Style = expanderStudent;
            else
                expanderMain.Style = expanderFake;
            
        }


        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
			var curStudent = DataContext as Student;
			var canEdit = false;
			var messageForUser = string.Empty;
			// canEdit only reflects whether the current lesson has started; the edit block below
			// also needs the student to be in another lesson (different Name) that is not enabled.
			canEdit = LessonControl.Current.IsStart;
			messageForUser = Common.NetExam.MessageText.StudentInputName;

			//Удостоверяемся, что сохраняем слушателя, не участвующего в экзамене из какой - либо группы или данные для экзаменуемого можно редактировать
			if ((curStudent.Group == Lesson.Group || Lesson.Group == null) && canEdit &&
				LessonControl.Current.Lessons.Any(l => l.Student != null && l.Student.id == curStudent.id && l.Name != LessonControl.Current.Name && !l.IsEnabled))
			{
				//Выдать сообщение "В данный момент редактировать данные слушателя нельзя, так как данный слушатель участвует в экзамене в дугой группе"
				MsgWindow.Show(Common.NetExam.MessageText.StudentEditingNotAllowed, "", MsgWindowType.Informaton);
				return;
			}

			// Last name is checked before first name, and both show the same StudentInputName
			// message, then focus the empty box.
			if (string.IsNullOrWhiteSpace(tbLastName.Text))
			{
				MsgWindow.Show(messageForUser, "", MsgWindowType.Informaton);
				tbLastName.Focus();
				return;
			}

			if (string.IsNullOrWhiteSpace(tbFirstName.Text))
			{
				// "Укажите имя слушателя"
				MsgWindow.Show(messageForUser, "", MsgWindowType.Informaton);
				tbFirstName.Focus();
				return;
			}

            var group = GroupControl.Current.lvGroups.SelectedItem as Group;
            var studentModel = DataContext as Student;

			// CommitEdit pushes the values pending in the binding group into the Student, so the
			// duplicate lookup and the restore below see what was typed.
			bindingGroups.CommitEdit();

			

            // A live duplicate stops the save; an archived duplicate is reactivated instead of
            // inserting a second row.
            var existentStudent = Database.FindStudentDublicateByStudent(studentModel);
            if (existentStudent != null && !existentStudent.IsArchive)
            {
                MsgWindow.Show(Common.NetExam.MessageText.StudentExist, "", MsgWindowType.Informaton);
                cbCategoryTS.Focus();
                return;
            }

			//Проверка на присутствие student и группы в контекте добавления
			var addingIsNotNeeded = !Database.Entity.Students.Any(g => g.id == studentModel.id);

			// After restoring, studentModel points to the archived entity, so the code assignment
			// below applies to that entity and not to the typed copy.
			if (existentStudent != null) // restore archived student
            {
                RestoreStudent(existentStudent, studentModel, group);
                studentModel = existentStudent;
            }

            // New and restored students get the next code in the group: codes 3, 7 and 5 give 8,
            // and an empty group gives 1. An existing student being edited keeps its code.
            if (addingIsNotNeeded || existentStudent != null)
                studentModel.code = group.Students.Count == 0 ? 1 : group.Students.Select(s => s.code).Max() + 1;
            
			// Only a brand-new, non-duplicate student is added to the group; a restored one gets
			// its group through RestoreStudent.
			if (existentStudent == null && addingIsNotNeeded)
				group.Students.Add(studentModel);

			//Очищает DataContext от данных student
			if (addingIsNotNeeded)
				DataContext = null;

			// Clearing DataContext for a new record means the next expansion builds another
			// Student with a new id instead of reusing the saved one.
			Database.Save();

			expanderMain.IsExpanded = false;
			GroupControl.Current.ReloadSudents();
			LessonSettings.Current.UpdateData();
		}

        /// <summary>
        /// Moves the archived entity to the chosen group, un-archives it and copies the typed
        /// fields onto it; enteredStudent is only read and is not added to the group.
        /// </summary>
        private static void RestoreStudent(Student archivedStudent, Student enteredStudent, Group group)
        {
            archivedStudent.Group = group;
            archivedStudent.groupId = group.id;
            archivedStudent.IsArchive = false;

            archivedStudent.lastName = enteredStudent.lastName;
            archivedStudent.firstName = enteredStudent.firstName;
            archivedStudent.middleName = enteredStudent.middleName;
            archivedStudent.birthday = enteredStudent.birthday;
            archivedStudent.jobPlace = enteredStudent.jobPlace;
            archivedStudent.doc_serial = enteredStudent.doc_serial;
            archivedStudent.doc_number = enteredStudent.doc_number;
            archivedStudent.doc_dt = enteredStudent.doc_dt;
            archivedStudent.doc_org = enteredStudent.doc_org;
            archivedStudent.category_type = enteredStudent.category_type;
            archivedStudent.card_number = enteredStudent.card_number;
        }

        /// <summary>
        /// Nothing is saved here; the Collapsed handler then reloads the controls from the bound
        /// Student.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            expanderMain.IsExpanded = false;
        }

        /// <summary>
        /// Deletion is refused while a lesson has started and any of its lessons holds this
        /// student, whatever that lesson's name or state. This check is wider than the one in Save.
        /// </summary>
        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
			var curStudent = DataContext as Student;
			if (curStudent != null)
			{
				var canEdit = false;
				var messageApp = string.Empty;
				var messageForUser = string.Empty;
				canEdit = LessonControl.Current.IsStart;
				messageForUser = Common.NetExam.MessageText.StudentDeleteQuestion;
				messageApp = Common.NetExam.MessageText.StudentNoDelete;

				//Удостоверяемся, что данные для слушателя, участвующего в экзамене из данной группы, можно удалить
				if ((curStudent.Group == Lesson.Group || Lesson.Group == null) && canEdit &&
					LessonControl.Current.Lessons.Any(l => l.Student != null && l.Student.id == curStudent.id))
				{
					//Выдать сообщение "В данный момент данные слушателя удалить нельзя, так как данный слушатель участвует в экзамене"
					MsgWindow.Show(messageApp, "", MsgWindowType.Informaton);
					return;
				}

				// The result is compared with true, so a dialog closed without an answer counts as
				// "no".
				var result = MsgWindow.Show(messageForUser, "", MsgWindowType.Question);
				if (result == true)
				{
					//Пришедший из Госавтоинспекции слушатель не должен быть удален из базы.
					//Он помечается как архивный, если его участие было в экзамене.
					if (curStudent.ExamStudents.Any(s => s.Exam.Instructor.UserType == UserType.Gibdd))
					
						curStudent.IsArchive = true;
					
					else //Если не из Госавтоинспекции, удлаление происходит из базы.
						Database.Entity.Students.DeleteObject(curStudent);
					
					Database.Save();
					GroupControl.Current.ReloadSudents();
				}
			}

			// Runs even when nothing was deleted or DataContext was empty.
			LessonSettings.Current.UpdateData();
		}

        /// <summary>
        /// The getter reports only the delete button, while the setter applies the value to both
        /// the delete and the report buttons.
        /// </summary>
        public Visibility ButtonsVisibility
        {
            get
            {
                return BtnDel.Visibility;
            }
            set
            {
                BtnDel.Visibility = value;
                BtnReport.Visibility = value;
            }
        }

		public void expanderMain_Expanded(object sender, RoutedEventArgs e)
		{
			// The category starts from the selected group. For a DOPOG group during a started
			// lesson with hazardous materials checked, cbMethodCource index 1, 2 and 3 pick
			// DOPOG_CISTERN, DOPOG_Class1 and DOPOG_Class7. Index 2, for example, yields
			// DOPOG_Class1; any other index keeps DOPOG.
			Guid groupId = (GroupControl.Current.lvGroups.SelectedItem as Group).id;
			var type = IsGroupNotSpecialConverter.static_convert(groupId);
			if (LessonControl.Current.IsStart && type == Database.e_ticketcategies.DOPOG)
			{
				if (LessonSettings.Current.rbHazardousMaterials.IsChecked == true && LessonSettings.Current.cbMethodCource.SelectedIndex == 1)
				{
					type = Database.e_ticketcategies.DOPOG_CISTERN;
				}
				if (LessonSettings.Current.rbHazardousMaterials.IsChecked == true && LessonSettings.Current.cbMethodCource.SelectedIndex == 2)
				{
					type = Database.e_ticketcategies.DOPOG_Class1;
				}
				if (LessonSettings.Current.rbHazardousMaterials.IsChecked == true && LessonSettings.Current.cbMethodCource.SelectedIndex == 3)
				{
					type = Database.e_ticketcategies.DOPOG_Class7;
				}
			}

			if (DataContext == null)
            {
                DataContext = new Student()
                {
                    id = Guid.NewGuid(),
                    birthday = DateTime.Now,
                    doc_dt = DateTime.Now,
                    IsArchive = false,
                    groupId = groupId,
                    category_type = (int)type
                };
            }
            else
            {
                var student = DataContext as Student;
                // An existing student gets a new group id and category only when the selected
                // group differs, so reopening it in the same group keeps its stored category.
                if (student.groupId != groupId)
                {
                    student.groupId = groupId;
                    student.category_type = (int)type;
                }
            }
            // The organization list is reassigned on every expansion, so each opening shows the
            // current Database.DocumentOrganizations.
            tbOrg.ItemsSource = Database.DocumentOrganizations;
        }

        private void expanderMain_Collapsed(object sender, RoutedEventArgs e)
        {
            // workaround, fixes bug with isvalid
            bindingGroups.BindingExpressions.ToList().ForEach(b => b.UpdateTarget());
        }

        private void BtnReport_Click(object sender, RoutedEventArgs e)
        {
            var student = DataContext as Student;
            // A report is offered only if the student has at least one exam run by the current
            // user.
            if (!student.ExamStudents.Any(s => s.Exam.Instructor.id == Database.CurrentUser.id))
            {
                MsgWindow.Show(Common.NetExam.MessageText.PrintStudentNoExams, "", MsgWindowType.Informaton);
                return;
            }

            // The print list holds the selected group's students whose group is linked to the
            // current instructor.
            var allStudents = (GroupControl.Current.lvGroups.SelectedItem as Group).Students
                .Where(s => s.Group.InstructorsToGroupsLinks.Any(ss => ss.Instructors_id == Database.CurrentUser.id));

            PrintStudentForm.PrintDialogShow(student, allStudents.ToList());
        }

        private void tbOrg_Loaded(object sender, RoutedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            if (comboBox != null)
            {
                // The editable ComboBox keeps its text box in the template part
                // PART_EditableTextBox; limiting that box limits typed organization names to 128
                // characters.
                var templatedParent = (TextBox)comboBox.Template.FindName("PART_EditableTextBox", comboBox);
                if (templatedParent != null)
                {
                    templatedParent.MaxLength = 128;
                }
            }
        }
    }

}
