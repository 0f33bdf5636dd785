/*
 * A user control bound to a Lesson through its DataContext, letting an operator pick a candidate,
 * start registration, stop the lesson or shut down the workstation. Each instance adds itself to a
 * shared static list when constructed. Starting checks the connection, the selection and duplicate
 * use of the student, then saves the database and registers. Stopping optionally saves results,
 * stops the lesson, saves again and recomputes the archived exam result for the student who was
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NetExam.DataAccess.DB.Entities;
using NetExam.DB;
using NetExam.Forms;
using NetExam.Service;
using Common;
using Common.NetExam;

namespace NetExam.Controls.Lessons
{
    public partial class LessonContainer : UserControl
    {
        /// <summary>
        /// Shared by all instances; created by the first constructor call, and every constructed
        /// container is appended, while nothing here removes entries.
        /// </summary>
        public static List<LessonContainer> Containers { get; set; }

        public LessonContainer()
        {
            InitializeComponent();
            // Each caption comes from Language.Instance.Get with a key and a fallback default
            // text.
            cbStudents.Text = Common.Language.Instance.Get("LessonContainer.Students", "Выберите кандидата");
            txFio.Text = Common.Language.Instance.Get("LessonContainer.Fio", "ФИО кандидата:");
            btSwitchOffRMK.Content = Common.Language.Instance.Get("LessonContainer.SwitchOffRMK", "Выключить РМК");
            txBirthday.Text = Common.Language.Instance.Get("LessonContainer.Birthday", "Дата рождения:");
            txCategory.Text = Common.Language.Instance.Get("LessonContainer.Category", "Категория:");
            txPersonalNumber.Text = Common.Language.Instance.Get("LessonContainer.PersonalNumber", "Личный номер:");

            BtnSave.Content = Common.Language.Instance.Get("LessonContainer.Save", "Начать");
            BtnStop.Content = Common.Language.Instance.Get("LessonContainer.Stop", "Завершить");
            BtnEdit.Content = Common.Language.Instance.Get("LessonContainer.Edit", "Анкета");
            // The questionnaire button shows only when the current LessonControl is in Lesson
            // mode, so LessonControl.Current must exist before any container is built.
            BtnEdit.Visibility = LessonControl.Current.LessonControlType==LessonControlType.Lesson?Visibility.Visible: Visibility.Collapsed;
            if (Containers == null) 
            {
                Containers = new List<LessonContainer>();
            }   
            Containers.Add(this);
            
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var les = DataContext as Lesson;
            if (!les.IsConnected)
            {
                MsgWindow.Show(MessageText.LessonIsNotConnect);
                return;
            }
            var curStudent = cbStudents.SelectedItem as Student;
            // A selection no longer in the lesson's StudentsList is treated as stale: the lesson's
            // student is cleared and the list reloaded before the prompt.
            if (curStudent == null || !les.StudentsList.Any(s => s.id == curStudent.id))
            {
                les.Student = null;
                les.RefreshStudentsList();
                MsgWindow.Show(MessageText.LessonSelectStudent);
                return;
            }

            // Rejects a student already assigned to another lesson (different Name) whose
            // IsEnabled is false.
            if(LessonControl.Current.Lessons.Any(l=>l.Student!=null && l.Student.id== curStudent.id && l.Name!=les.Name && l.IsEnabled==false))
            {
                MsgWindow.Show(MessageText.LessonStudentAlreadyExistInLessons);
                return;
            }

            // In inspector mode a student who already has an ExamStudents entry in the current
            // exam cannot be started again.
            if (LessonControl.Current.LessonControlType == LessonControlType.Inspector)
            {
                if (LessonControl.Current.CurrectExam.ExamStudents.Any(s => s.Student.id == curStudent.id))
                {
                    MsgWindow.Show(MessageText.LessonStudentAlreadyExistInExam);
                    return;
                }
            }
            // Pending database changes are saved before the student is assigned and registration
            // is started.
            Database.Save();            
            les.Student = curStudent; 
            if (les.Student != null)
            {
                les.ExecuteRegistration();
            }
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if(cbStudents.SelectedItem!=null)
            {
                EditStudentForm.EditDialogShow(cbStudents.SelectedItem as Student);
                // After the dialog the combo text is reset to the student's FullName so an edited
                // name is shown.
                if(cbStudents.SelectedItem is Student)
                    cbStudents.Text = (cbStudents.SelectedItem as Student).FullName;
            }
            else
            {
                MsgWindow.Show(MessageText.LessonSelectStudentForEdit);
            }
        }

        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            var les = DataContext as Lesson;
            if (les == null) 
                return;
            // Continues only when the user confirms the question, meaning Show returns true.
            if(MsgWindow.Show(MessageText.LessonStopLesson, types: MsgWindowType.Question)==true)
            {
                if(les.IsConnected)
                {
                    if (LessonControl.Current.LessonControlType == LessonControlType.Lesson)
                    {
                        // In Lesson mode results are saved to the current exam only when the
                        // client finished or broke off the test and the lesson is not already
                        // saved.
                        if (les.Client.ClientTestiongStatus == SharedNetExam.ClientTestiongStatus.TestComplete || les.Client.ClientTestiongStatus == SharedNetExam.ClientTestiongStatus.TestBreak)
                        {
                            if(!les.IsSave)
                            {
                                les.Save(LessonControl.Current.CurrectExam);    
                            }
                        }
                    }                    
                    // Captured before Stop so the archive lookup below uses the student the lesson
                    // had when stopping.
                    var stopStudent = les.Student;
                    les.Stop();
                    Database.Save();

                    // Takes the first archive of the current exam for that student; with no
                    // student or no archive nothing is recomputed, otherwise Result is
                    // recalculated and saved.
                    ExamArchive curEarch = stopStudent == null ? null : LessonControl.Current.CurrectExam.ExamArchives.FirstOrDefault(archive => archive.Student.id == stopStudent.id);
                    if (curEarch != null)
                    {
                        curEarch.Result = ExamService.ExamIsCorrect(curEarch.Exam, curEarch.Student);
                        Database.Save();
                    }
                } 
            }
        }

        private void cbStudents_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            var les = DataContext as Lesson;
            // Shutdown needs a connected lesson and a confirmed question; otherwise nothing
            // happens.
            if(les.IsConnected)
            {
                if(MsgWindow.Show(MessageText.LessonShutdownQuestion, types: MsgWindowType.Question)==true)
                {
                    les.Shutdown();   
                }
            }
        }    

        private void cbStudents_Initialized(object sender, EventArgs e)
        {

        }

        private void cbStudents_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb != null)
            {
                // The editable combo's inner TextBox is found and its selection collapsed to the
                // start, so the chosen text is not left highlighted.
                TextBox t = GetDescendantByType(cb, typeof(TextBox)) as TextBox;
                if (t != null)
                {
                    t.SelectionStart = 0;
                    t.SelectionLength = 0;
                }
            }
        }

        /// <summary>
        /// Depth-first search returning the first visual whose exact runtime type equals type, so
        /// subclasses do not match; ApplyTemplate is called first so templated children exist
        /// before they are counted, and null comes back when element is null or nothing matches.
        /// </summary>
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
            {
                return null;
            }

            if (element.GetType() == type)
            {
                return element;
            }

            Visual foundElement = null;
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++)
            {
                foundElement = GetDescendantByType(System.Windows.Media.VisualTreeHelper.GetChild(element, i) as Visual, type);
                if (foundElement != null)
                {
                    break;
                }
            }

            return foundElement;
        }

        private void cbStudents_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Category label is shown for the PDD option and hidden for hazardous materials; if
            // neither radio button is checked the visibility stays as it was.
            if (LessonSettings.Current.rbPDD.IsChecked==true)
            {
                txCategory.Visibility = Visibility.Visible;
            }
            else if (LessonSettings.Current.rbHazardousMaterials.IsChecked==true)
            {
                txCategory.Visibility = Visibility.Collapsed;
            }
        }
    }  
    
}
