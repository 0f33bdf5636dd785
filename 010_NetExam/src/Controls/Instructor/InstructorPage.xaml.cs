/*
 * Hosts the groups and lesson tabs and refreshes lesson data when the user switches to the lesson
 * tab. The switch is blocked with a message when the school's licence has expired.
 */
namespace NetExam.Controls.Instructor
{
    using NetExam.Controls.Instructor.Groups;
    using NetExam.Controls.Lessons;
    using NetExam.DataAccess.DB;
    using NetExam.DataAccess.DB.Entities;
    using NetExam.DB;
    using NetExam.Forms;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Common.NetExam;
    using NLog;
    using Logger = Dorleria.Utilities.Catalogizer.Logger;

    /// <summary>
    /// Логика взаимодействия для InstructorPage.xaml
    /// </summary>
    public partial class InstructorPage : Page
    {
        /// <summary>
        /// Index of the tab seen at the last SelectionChanged. Starting at -1 makes the first visit
        /// to the lesson tab count as a switch.
        /// </summary>
        int LastIndex = -1;

        public InstructorPage()
        {
            InitializeComponent();

            group.Header = Common.Language.Instance.Get("InstructorPage.Group", "Группы");
            lesson.Header = Common.Language.Instance.Get("InstructorPage.Lesson", "Занятие");
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as TabControl).SelectedIndex == 1)
            {
                // SelectionChanged also bubbles up from lists and combo boxes inside the tabs. The
                // refresh therefore runs only when the lesson tab was not already the selected
                // one.
                if ((sender as TabControl).SelectedIndex != LastIndex)
                {
                    // A null end date means no expiry. An end date in the past shows a message and
                    // sends the user back to the first tab.
                    if (Database.SchoolInfo.lic_dt_end != null && 
                        Database.SchoolInfo.lic_dt_end < DateTime.Now)
                    {
                        NetExam.Forms.MsgWindow.Show(Common.NetExam.MessageText.SchoolEndLicense, "", MsgWindowType.Informaton);
                        (sender as TabControl).SelectedIndex = 0;
                    }


                    if (LessonSettings.Current.Visibility == Visibility.Visible)
                    {
                        // Обновляем список группы, если страничка настройки видима
                        LessonSettings.Current.UpdateData();

                        //Выбираем текущую группу
                        if (GroupControl.Current.lvGroups.SelectedItem != null)
                        {
                            // The group selected on the groups tab is preselected in the lesson
                            // settings, so the choice carries over when switching tabs.
                            LessonSettings.Current.cbGroups.SelectedItem = GroupControl.Current.lvGroups.SelectedItem;
                        }
                    }
                    LessonControl.Current.UpdateData();
                }
            }

            LastIndex = (sender as TabControl).SelectedIndex;
        }
    }
}
