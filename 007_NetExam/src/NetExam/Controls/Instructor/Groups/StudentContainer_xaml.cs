/*
 * Code-behind for a WPF user control that shows one Student, taken from its DataContext, inside an
 * expander where it can be added, edited, deleted or printed as a report. The constructor injects
 * services with BuildUp and places localized strings in the control's Resources before
 * InitializeComponent, then labels the named elements. Expanding binds a new or existing student
 * to the group selected in GroupControl.Current.lvGroups. Saving commits bindingGroups, assigns a
 * code, persists through StudentService and reloads GroupControl's students, while collapsing
 * refreshes every binding target from the source. Save and delete first check
 * LessonControl.CanEditOrDeleteGroup, and they refresh LessonControl's group list only while no
 * lesson's client has a Ticket or Theory.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Shared;
using Dorleria.Toolkit.WPF.Events;
using Dorleria.Toolkit.WPF.Extensions;
using Dorleria.Toolkit.WPF.Localization;
using Microsoft.Practices.Unity;
using NetExam.Controls.Crane;

namespace NetExam.Controls
{
    /// <summary>
    /// Interaction logic for StudentContainer.xaml
    /// </summary>
    public partial class StudentContainer
    {
        /// <summary>
        /// Set by BuildUp in the constructor through the Unity Dependency attribute; used for
        /// student lookups, deletion and SaveChanges.
        /// </summary>
        [Dependency]
        public IStudentService StudentService
        {
            get;
            set;
        }

        /// <summary>
        /// Also set by BuildUp; its exam-student records decide whether a student is archived
        /// rather than deleted, and whether a report may be printed.
        /// </summary>
        [Dependency]
        public IExamStudentService ExamStudentService
        {
            get;
            set;
        }

        public StudentContainer()
        {
            // Runs first so both injected services are set before any handler uses them.
            this.BuildUp();

            // These entries go into the control's own Resources before InitializeComponent, so
            // they are already present while the markup loads.
            Resources.Add("StudentContainer.AddStudent", LocalizationService.Instance.GetValueOrDefault("StudentContainer.AddStudentCrane", "Добавить кандидата"));
            Resources.Add("StudentContainer.ExamSucceed", LocalizationService.Instance.GetValueOrDefault("StudentContainer.ExamSucceed", "Экзамен сдан"));
            Resources.Add("StudentContainer.ExamFailed", LocalizationService.Instance.GetValueOrDefault("StudentContainer.ExamFailed", "Экзамен не сдан"));

            InitializeComponent();

            // Named elements exist only after InitializeComponent; each key falls back to the
            // given default text when no localized value is found.
            BtnDel.Content = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Del", "x");
            BtnReport.Content = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Report", "Отчет");
            txFio.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.FioCrane", "ФИО кандидата:");
            txBirthday.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Birthday", "Дата рождения:");
            txPassportData.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.PassportData", "Паспортные данные");
            txSeria.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Seria", "Серия:");
            txNumber.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Number", "Номер:");
            txDate.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Date", "Дата выдачи:");
            txOrgTitle.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.OrgTitle", "Наименование учреждения, выдавшего документ:");
            txCategoryTS.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.CategoryTS", "Категория ТС:");
            txPersonalNumber.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.PersonalNumber", "Личный номер:");
            BtnSave.Content = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Save", "Сохранить");
            BtnCancel.Content = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Cancel", "Отменить");
            txJobPlace.Text = LocalizationService.Instance.GetValueOrDefault("EditStudentForm.JobPlace", "Место работы");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.IsInDesignMode())
            {
                // In the designer no style is applied; otherwise a visible delete button selects
                // ExpanderStud and a hidden one selects Expander_Fake.
                var StyleStud = Application.Current.Resources["ExpanderStud"] as Style;
                var Expander_Fake = Application.Current.Resources["Expander_Fake"] as Style;
                if (BtnDel.Visibility == Visibility.Visible)
                    expanderMain.Style = StyleStud;
                else
                    expanderMain.Style = Expander_Fake;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var currentStudent = DataContext as Student;

            // A student already in a group that LessonControl reports as locked cannot be saved; a
            // student with no Group yet skips this check.
            if (currentStudent != null)
            {
                if (currentStudent.Group != null && !LessonControl.CanEditOrDeleteGroup(currentStudent.Group.Id))
                {
                    MsgWindow.Show(Common.NetExam.MessageText.GroupNoDeleteAndEdit_Crane);
                    return;
                }
            }

            var isReadyExams = false;

            if ((currentStudent.Group == Lesson.Group || Lesson.Group == null) && isReadyExams)
            {
                MsgWindow.Show(Common.NetExam.MessageText.StudentEditingNotAllowed);
                return;
            }

            // The name is required; focus returns to the name box so it can be filled in.
            if (string.IsNullOrWhiteSpace(tbName.Text))
            {
                MsgWindow.Show(Common.NetExam.MessageText.StudentInputName_Crane);
                tbName.Focus();
                return;
            }

            var gr = GroupControl.Current.lvGroups.SelectedItem as Group;
            var student = DataContext as Student;

            // CommitEdit pushes the form's values into the bound Student before they are read; a
            // student not yet in the selected group then gets the next code, e.g. existing codes
            // 1, 2 and 5 give 6, and an empty group gives 1.
            bindingGroups.CommitEdit();
            if (!gr.Students.Any(s => s.Id == student.Id))
                student.Code = gr.Students.Count == 0 ? 1 : gr.Students.Select(s => s.Code).Max() + 1;
            student.Name = student.Name.Trim();

            // A student unknown to StudentService is new: it joins the selected group so
            // SaveChanges inserts it, and DataContext is cleared so the next expand creates a
            // fresh Student.
            if (!StudentService.GetStudents().Any(g => g.Id == student.Id))
            {
                gr.Students.Add(student);

                DataContext = null;
            }

            StudentService.SaveChanges();

            expanderMain.IsExpanded = false;
            GroupControl.Current.ReloadSudents();

            // The group list is rebuilt only when no lesson's client has a Ticket or Theory set;
            // otherwise it is left as it is.
            if (!LessonControl.Current.Lessons.Any(l =>
            {
                var cl = l.GetClient();
                return cl != null && (cl.Ticket != null || cl.Theory != null);
            }))
            {
                LessonControl.Current.FeedGroupList();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Collapsing raises expanderMain_Collapsed, which drops edits that were never
            // committed.
            expanderMain.IsExpanded = false;
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            var curStudent = DataContext as Student;

            // The same locked-group check as in BtnSave_Click.
            if (curStudent.Group != null)
            {
                if (!LessonControl.CanEditOrDeleteGroup(curStudent.Group.Id))
                {
                    MsgWindow.Show(Common.NetExam.MessageText.GroupNoDeleteAndEdit_Crane);
                    return;
                }
            }

            if (curStudent != null)
            {
                var deleteQuestion = Common.NetExam.MessageText.StudentDeleteQuestion_Crane;

                if (MsgWindow.Show(deleteQuestion, string.Empty, MsgWindowType.Question) == true)
                {
                    // If any exam record links this student to an exam whose instructor is a
                    // Customer, the student is only marked IsArchive so its row remains; otherwise
                    // it is deleted.
                    if (ExamStudentService.SelectAllFromUserDatabase().Any(s => s.StudentId == curStudent.Id && s.Exam.Instructor.UserType == UserType.Customer))
                    {
                        curStudent.IsArchive = true;
                    }
                    else
                    {
                        StudentService.Delete(curStudent);
                    }

                    StudentService.SaveChanges();

                    // Reloads the group's student list so the deleted or archived student leaves
                    // the view.
                    GroupControl.Current.ReloadSudents();
                }
            }

            if (!LessonControl.Current.Lessons.Any(l =>
            {
                var cl = l.GetClient();
                return cl != null && (cl.Ticket != null || cl.Theory != null);
            }))
            {
                LessonControl.Current.FeedGroupList();
            }
        }

        /// <summary>
        /// The delete and report buttons share one visibility; the getter reads the delete
        /// button's, which UserControl_Loaded also uses to choose the expander style.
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

        /// <summary>
        /// Public, so it can also be called directly; when both sender and e are null the lock
        /// check is skipped. It reads the Id of the selected group, so a group must be selected.
        /// </summary>
        public void expanderMain_Expanded(object sender, RoutedEventArgs e)
        {
            var g = (GroupControl.Current.lvGroups.SelectedItem as Group).Id;

            // For a locked group the expander is collapsed again right after the message, so the
            // form never opens.
            if ((sender != null || e != null) && !LessonControl.CanEditOrDeleteGroup(g))
            {
                MsgWindow.Show(Common.NetExam.MessageText.GroupNoDeleteAndEdit_Crane);
                ((Expander)sender).IsExpanded = false;
                return;
            }

            // With no bound student a new one is created with a fresh Guid, today's dates and the
            // selected group's id; an existing student is moved to the selected group.
            if (DataContext == null)
            {
                DataContext = new Student
                {
                    Id = Guid.NewGuid(),
                    Birthday = DateTime.Now,
                    DocDt = DateTime.Now,
                    IsArchive = false,
                    GroupId = g
                };
            }
            else
            {
                var stud = DataContext as Student;
                if (stud.GroupId != g)
                {
                    stud.GroupId = g;
                }
            }

            // The organization list is reloaded on every expand.
            tbOrg.ItemsSource = StudentService.GetDocumentOrganizationsList();
        }

        private void expanderMain_Collapsed(object sender, RoutedEventArgs e)
        {
            // UpdateTarget re-reads each binding from the Student, so field edits not committed by
            // Save are replaced with the stored values.
            bindingGroups.BindingExpressions.ToList().ForEach(b => b.UpdateTarget());
        }

        private void BtnReport_Click(object sender, RoutedEventArgs e)
        {
            // Anything other than a bound Student is treated as a caller error.
            if (DataContext == null || !(DataContext is Student))
                throw new ArgumentException();

            var student = DataContext as Student;

            // Printing needs at least one exam of this student run by the current user; All is
            // true for an empty sequence, so a student with no exams also gets the message.
            if (ExamStudentService.SelectAllFromUserDatabase().Where(w => w.StudentId == student.Id).All(s => s.Exam.Instructor.Id != App.Current.CurrentUser.Id))
            {
                MsgWindow.Show(Common.NetExam.MessageText.PrintStudentNoExams_Crane);
                return;
            }

            var group = GroupControl.Current.lvGroups.SelectedItem as Group;

            // The report covers the students of the selected group, provided that group is linked
            // to the current instructor; the list is passed with the chosen student to
            // PrintDialogShow.
            var students = StudentService.GetStudents()
                .Where(s => group.Id == s.GroupId && s.Group.InstructorsToGroupsLinks.Any(ss => ss.InstructorsId == App.Current.CurrentUser.Id)).ToList();

            Forms.PrintStudentForm.PrintDialogShow(student, students);
        }
    }
}
