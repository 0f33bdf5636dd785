/*
 * A WPF user control that shows and edits one Student, its DataContext, inside an expander,
 * against the group selected in GroupControl.Current.lvGroups. Expanding binds a blank Student for
 * that group when none is bound. Saving validates the input, commits the binding group, adds a new
 * student to the group and saves through IStudentService, then refreshes the student list. Cancel,
 * delete and report act on the same bound Student, and the three name boxes pass typed and pasted
 * text through RussianTextValidator.PreventCheeting, showing a tooltip when input is rewritten.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Forms;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.WPF.Localization;

namespace Dorleria.NetExam.Controls.Instructor.Groups
{
    /// <summary>
    /// Логика взаимодействия для StudentContainer.xaml
    /// </summary>
    public partial class StudentContainer : UserControl
    {
        /// <summary>
        /// Setter of TextComposition.Text, fetched by reflection with non-public access allowed;
        /// the preview text handler calls it to replace the characters being typed.
        /// </summary>
        public static readonly MethodInfo TextComposition_TextProperty =
            typeof(TextComposition).GetProperty("Text", BindingFlags.Public | BindingFlags.Instance)!.GetSetMethod(true);
        /// <summary>
        /// Services are resolved once from the Catel service locator in the constructor and kept
        /// for the control's lifetime.
        /// </summary>
        private readonly IStudentService _studentService;
        private readonly IExamStudentService _examStudentService;
        private readonly IExamService _examService;
        private readonly IInstructorService _instructorService;
        private readonly IGroupService _groupService;
        private readonly IStudentCategoryService _studentCategoryService;

        /// <summary>
        /// Smallest age in full years that Save accepts; YoungerThanMinimumAge compares against it.
        /// </summary>
        private const int MinimumAge = 16;
        
        public StudentContainer()
        {
            _studentService = ServiceLocator.Default.ResolveType<IStudentService>();
            _examStudentService = ServiceLocator.Default.ResolveType<IExamStudentService>();
            _instructorService = ServiceLocator.Default.ResolveType<IInstructorService>();
            _groupService = ServiceLocator.Default.ResolveType<IGroupService>();
            _examService = ServiceLocator.Default.ResolveType<IExamService>();
            _studentCategoryService = ServiceLocator.Default.ResolveType<IStudentCategoryService>();
            
            // These strings go into Resources before InitializeComponent, so they are already
            // present when the markup loads.
            Resources.Add("StudentContainer.AddStudent", LocalizationService.Instance.GetValueOrDefault("StudentContainer.AddStudent", "Добавить курсанта"));
            Resources.Add("StudentContainer.ExamSucceed", LocalizationService.Instance.GetValueOrDefault("StudentContainer.ExamSucceed", "Экзамен сдан"));
            Resources.Add("StudentContainer.ExamFailed", LocalizationService.Instance.GetValueOrDefault("StudentContainer.ExamFailed", "Экзамен не сдан"));


            InitializeComponent();
            // Named elements exist only after InitializeComponent, so their texts are set here and
            // not earlier.
            BtnDel.Content = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Del", "x");
            BtnReport.Content = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Report", "Отчет");

            this.txPassportData.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.PassportData", "Паспортные данные");
            this.txSeria.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Seria", "Серия:");
            this.txNumber.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Number", "Номер:");
            this.txDate.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Date", "Дата выдачи:");
            this.txOrgTitle.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.OrgTitle", "Наименование учреждения, выдавшего документ:");
            this.txCategoryTS.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.CategoryOrSubcategory", "Категория (подкатегория) ТС:");
            this.txPersonalNumber.Text = LocalizationService.Instance.GetValueOrDefault("StudentContainer.PersonalNumber", "Личный номер:");
            this.BtnSave.Content = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Save", "Сохранить");
            this.BtnCancel.Content = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Cancel", "Отменить");
            
            // Paste into the first, last and middle name boxes goes through PasteHandler, the same
            // filter that typed input meets.
            DataObject.AddPastingHandler(tbFirstName, PasteHandler);
            DataObject.AddPastingHandler(tbLastName, PasteHandler);
            DataObject.AddPastingHandler(tbMidName, PasteHandler);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Skipped in the designer, where the application resources read below may not exist.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            
            var stylePrev = (App.Current.Resources["ExpanderStud"] as Style);
            var styleFake = (App.Current.Resources["Expander_Fake"] as Style);
            // The style is chosen once on load from BtnDel's visibility, which ButtonsVisibility
            // sets, so a later visibility change does not restyle the expander.
            expanderMain.Style = BtnDel.Visibility == Visibility.Visible ? stylePrev : styleFake;
        }
        
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Each check shows its message, focuses the field and returns before any data is
            // changed or committed.
            if (String.IsNullOrWhiteSpace(tbFirstName.Text)) {
                MsgWindow.Show(MessageText.StudentInputFirstName);
                tbFirstName.Focus();
                return;
            }

            if (String.IsNullOrWhiteSpace(tbLastName.Text)) {
                MsgWindow.Show(MessageText.StudentInputLastName);
                tbLastName.Focus();
                return;
            }

            if (!tpBirthday.SelectedDate.HasValue) {
                MsgWindow.Show(MessageText.StudentInputBirthday);
                tpBirthday.Focus();
                return;
            }

            if (YoungerThanMinimumAge())
            {
                MsgWindow.Show(MessageText.StudentMustBeOverMinimumAge);
                tpBirthday.Focus();
                return;
            }

            // Selected group, which receives a new student and supplies the codes of its existing
            // students.
            var item = GroupControl.Current.lvGroups.SelectedItem as Group;
            var curItem = this.DataContext as Student;

            // A student already stored with archived exam entries cannot be edited.
            if (_studentService.HaveStudent(curItem.Id) && curItem.ExamArchiveEntries.Count > 0)
            {
                MsgWindow.Show(MessageText.CanNotEditHasExam);
                return;
            }

            // Editing is also refused while a test object for this student reports CanInterrupt.
            if (Controls.Tests.TestControl.Current.TestObjects.Any(to =>
                to.StudentViewModel?.Student != null && to.StudentViewModel.Student.Id == curItem.Id && to.CanInterrupt))
            {
                MsgWindow.Show(MessageText.CanNotEditHasTest);
                return;
            }

            // Pending control values are written into the Student only after all checks pass, so
            // the duplicate check below sees the edited values.
            bindingGroups.CommitEdit();

            bool isExistingStudentDublicate = _studentService.FindStudentDuplicateByStudent(curItem);

            if (isExistingStudentDublicate == true)
            {
                MsgWindow.Show(MessageText.StudentExist);
                tbCategoryTS.Focus();
                return;
            }

            // A student not yet in the group gets the next code: an empty group gives 1, and codes
            // 1, 2 and 5 give 6.
            if (!item.Students.Any(s => s.Id == curItem.Id))
                curItem.Code = item.Students.Count == 0 ? 1 : item.Students.Select(s => s.Code).Max() + 1;

            // Only a student the service does not yet know is added to the group; existing
            // students are saved in place.
            if (!_studentService.HaveStudent(curItem.Id))
            {
                item.Students.Add(curItem);
                DataContext = null; //Чтобы не было StackOverflow при отображении уже созданного студента
            }

            _studentService.SaveChanges();
            expanderMain.IsExpanded = false;
            ServiceLocator.Default.ResolveType<StudentControlModel>().OnGroupChanged();
            GroupControl.Current.ReloadSudents();
            // Rebinding the same object forces every binding to re-read it; after a new student,
            // DataContext is already null and stays null.
            var dc = this.DataContext; this.DataContext = null; this.DataContext = dc;
        }

        /// <summary>
        /// Проверка возраста обучаемого
        /// </summary>
        /// <returns>Возвращает TRUE, если обучаемый не достиг минимального возраста</returns>
        private bool YoungerThanMinimumAge()
        {
            // Full years: the year difference is reduced by one when this year's birthday is still
            // ahead, so a year difference of 16 with the birthday later in the year gives 15 and
            // Save refuses.
            int age = DateTime.Now.Year - tpBirthday.SelectedDate.Value.Year;
            if (tpBirthday.SelectedDate.Value > DateTime.Now.AddYears(-age)) age--;
            
            return age < MinimumAge;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The expander is collapsed first; its Collapsed handler pulls the bound values back
            // into the controls.
            expanderMain.IsExpanded = false;
            var studentForReload = DataContext as Student;
            if (studentForReload != null)
            {
                // The service reloads the student, and the rebinding below makes the fields show
                // the reloaded values.
                _studentService.ReloadEntity(studentForReload);
                var dc = DataContext;
                DataContext = null;
                DataContext = dc;
            }
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            var student = this.DataContext as Student;
            if (student != null)
            {
                // The running-test guard applies only when the student belongs to the current
                // group or no current group is set.
                if ((student.Group == _groupService.GetCurrentGroup()) || (_groupService.GetCurrentGroup() == null))
                {
                    if (Tests.TestControl.Current.IsStart)
                    {
                        MsgWindow.Show(MessageText.StudentNoDelete);
                        return;
                    }
                }

                // Removal happens only when the question window returns true.
                var res = MsgWindow.Show(MessageText.StudentDeleteQuestion, "", MsgWindowType.Question);
                if (res == true)
                {
                    // A wait window stays open while the student is removed and saved, and is
                    // closed right after.
                    MsgWindow.Show(
                        Dorleria.NetExam.Common.Language.Instance.Get("TestListControl.RemovingStudentPleaseWait", "Пожалуйста, подождите..."),
                        Dorleria.NetExam.Common.Language.Instance.Get("TestListControl.RemovingStudent", "Удаляю кандидата..."),
                        MsgWindowType.Wait
                    );
                    _studentService.RemoveStudent(student);
                    _studentService.SaveChanges();
                    MsgWindow.Close();
                    
                    ServiceLocator.Default.ResolveType<StudentControlModel>().OnGroupChanged();
                    GroupControl.Current.ReloadSudents();
                }
            }
        }

        public Visibility ButtonsVisibility
        {
            // Both buttons share one visibility, so the getter reads only BtnDel.
            get => BtnDel.Visibility;
            set
            {
                BtnDel.Visibility = value;
                BtnReport.Visibility = value;
            }
        }

        private void newDataContext()
        {
            // A blank student is created only when nothing is bound; it has a new Guid, today's
            // date as birthday and document date, the selected group's id and CategoryType 2, and
            // is not persisted until Save adds it to the group.
            if (this.DataContext == null)
            {
                var curGroupId = (GroupControl.Current.lvGroups.SelectedItem as Group).Id;
                this.DataContext =
                    new Student()
                    {
                        Id = Guid.NewGuid(),
                        Birthday = DateTime.Now.Date,
                        DocDt = DateTime.Now.Date,
                        IsArchive = false,
                        GroupId = curGroupId,
                        CategoryType = 2,
                    };
            }
        }

        public void expanderMain_Expanded(object sender, RoutedEventArgs e)
        {
            var curGroup = GroupControl.Current.lvGroups.SelectedItem as Group;
            var curGroupId = curGroup.Id;
            if (this.DataContext == null)
            {
                newDataContext();
            }
            else
            {
                var item = this.DataContext as Student;
                // A bound student whose GroupId differs from the selected group is moved to that
                // group with CategoryType reset to 2; this change is stored only when Save runs.
                if (item.GroupId != curGroupId)
                {
                    item.GroupId = curGroupId;
                    item.CategoryType = 2;
                }
            }

            // Both lists are reloaded on every expand, so organizations and categories added
            // elsewhere appear.
            tbOrg.ItemsSource = _studentService.GetDocumentOrganizations().Select(x => x);
            tbCategoryTS.ItemsSource = _studentCategoryService.GetStudentCategories();
        }
        
        private void expanderMain_Collapsed(object sender, RoutedEventArgs e)
        {
            // Refreshing every binding from its source drops input that was never committed by
            // Save.
            bindingGroups.BindingExpressions.ToList().ForEach(b => b.UpdateTarget());
            var student = this.DataContext as Student;
            // An unsaved new student is unbound, so the next expand creates a fresh one instead of
            // reusing half-entered data.
            if (this.DataContext != null && !_studentService.HaveStudent(student.Id))
            {
                this.DataContext = null;
            }
        }

        private void BtnReport_Click(object sender, RoutedEventArgs e) // печать отчета
        {
            var student = DataContext as Student;
            // A report needs at least one exam of this student held by the current instructor.
            if (!_examService.ExistsExamByInstructorAndStudent(student.Id, _instructorService.GetCurrentUser().Id))
            {
                MsgWindow.Show(MessageText.PrintStudentNoExams);
                return;
            }
            Dorleria.NetExam.Common.MsgWindow.Show(App.Current.MainWindow,
                Dorleria.NetExam.Common.Language.Instance.Get("StudentContainer.PleaseWait", "Пожалуйста, подождите..."),
                Dorleria.NetExam.Common.Language.Instance.Get("StudentContainer.ShowReport", "Отображаю тест..."),
                MsgWindowType.Wait
            );

            var currentGroup = GroupControl.Current.lvGroups.SelectedItem as Group;
            if (currentGroup == null)
            {
                throw new NullReferenceException("currentGroup");
            }
            var instructorId = _instructorService.GetCurrentUser().Id;
            // Students passed to the print form are limited to those of the selected group whose
            // ids the exam service returns for this instructor and group.
            var instructorStudentsIdHash = _examService.GetStudentIdsByInstructorAndGroup(instructorId, currentGroup.Id);
            var students = currentGroup.Students.ToList().Where(item => instructorStudentsIdHash.Contains(item.Id)).ToList();
            // The wait window is closed before the print dialog opens.
            Dorleria.NetExam.Common.MsgWindow.Close();

            PrintStudentForm.PrintDialogShow(student, students);
        }

        /// <summary>
        /// Проверка вводимых символов на язык
        /// Запрет ввода не кирилицы
        /// </summary>
        private void UIElement_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // PreventCheeting may rewrite the text through the ref argument; when it returns
            // false, the typed input passes unchanged and any open tooltip is hidden.
            var text = e.Text;

            if (!RussianTextValidator.PreventCheeting(ref text))
            {
                if (sender is TextBox castSender)
                {
                    if (castSender.ToolTip is ToolTip toolTip)
                        toolTip.IsOpen = false;
                }
                return;
            }
            
            // The rewritten text replaces what the composition will insert, through the reflected
            // setter.
            TextComposition_TextProperty.Invoke(e.TextComposition, new object[] {text});
            
            if (!(sender is TextBox textBoxCast) || !(textBoxCast.ToolTip is ToolTip castToolTip))
                return;

            castToolTip.PlacementTarget = sender as Control;
            castToolTip.IsOpen = true;
            castToolTip.Content = LocalizationService.Instance.GetValueOrDefault("StudentContainer.RussianText",
                "Используйте кириллическую раскладку клавиатуры!");

            // The warning tooltip closes itself after three seconds; the timer stops on its first
            // tick, so it fires only once.
            DispatcherTimer timer = new DispatcherTimer(); 
            timer.Interval = TimeSpan.FromSeconds(3); 
            timer.Tick += (o, args) =>
            { 
                castToolTip.IsOpen = false; 
                timer.Stop(); 
            }; 
            timer.Start();
        }

        private void TbLastName_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Leaving the box hides the warning tooltip so it does not linger over other fields.
            if (sender is TextBox castTextBox)
            {
                if (castTextBox.ToolTip is ToolTip toolTip)
                    toolTip.IsOpen = false;
            }
        }
        
        void PasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Paste is cancelled by default, so data without Unicode text is never pasted.
            var allowPaste = false;
            if (e.DataObject.GetDataPresent(DataFormats.UnicodeText))
            {
                var clipBoardContent = e.DataObject.GetData(DataFormats.UnicodeText) as string;

                // When the validator rewrites the text, the clipboard is replaced with the
                // rewritten text and this paste is still cancelled; text that needs no change is
                // pasted as is.
                if (RussianTextValidator.PreventCheeting(ref clipBoardContent))
                {
                    Clipboard.Clear();
                    Clipboard.SetData(DataFormats.UnicodeText, clipBoardContent);
                }
                else
                    allowPaste = true;
            }

            if (!allowPaste)
                e.CancelCommand();
        }
    }
}
