/*
 * Blocks the lesson tab when the school's license has expired, and refreshes the shared lesson
 * control whenever that tab is entered. Group and lesson headers are localized first. On a switch
 * onto index 1 from another index, an expired license shows a message and queues a reset to index
 * 0. Crane.LessonControl.Current.UpdateData is then called.
 */
using NetExam.DB;
using Dorleria.NetExam.Shared;
using System;
using System.Windows.Controls;
using Dorleria.NetExam.Infrastructure.Extensions;
using Common;
using Common.NetExam;

namespace NetExam.Controls
{
    public partial class InstructorPage : Page
    {
        private int LastIndex = -1;
        public InstructorPage()
        {
            this.InitializeComponent();

            group.Header = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("InstructorPage.Group", "Группы");
            lesson.Header = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("InstructorPage.Lesson", "Занятие");
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tabControl = sender as TabControl;

            if (tabControl == null)
            {
                throw new ArgumentNullException(nameof(sender), "tabControl is null");
            }

            if (IsTabControlSwitchedToLesson(tabControl))
            {
                if (Database.SchoolInfo.IsLicenseExpired())
                {
                    MsgWindow.Show(MessageText.SchoolEndLicense);
                    // Queued so the reset happens after this handler returns; the handler then
                    // fires again and records index 0.
                    this.Dispatcher.BeginInvoke(
                        new System.Action(() =>
                        {
                            // Если срок лицензии истек, то вкладку Занятие будет закрыта.
                            tabControl.SelectedIndex = 0;
                        }));
                }

                // Runs on every switch onto index 1, even when the license has expired, because
                // the reset to index 0 is only queued at this point.
                Crane.LessonControl.Current.UpdateData();
            }

            LastIndex = tabControl.SelectedIndex;
        }

        private bool IsTabControlSwitchedToLesson(TabControl tabControl)
        {
            // For example, LastIndex 0 and SelectedIndex 1 give true; reselecting 1 gives false.
            return tabControl.SelectedIndex == 1 && !(tabControl.SelectedIndex == LastIndex);
        }
    }
}
