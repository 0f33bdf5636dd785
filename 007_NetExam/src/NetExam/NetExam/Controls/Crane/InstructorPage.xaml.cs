/*
 * Blocks the second tab when the school's license has expired. When the selection moves onto index
 * 1 from another index and the license check reports expiry, a message is shown and the selection
 * is sent back to index 0. LastIndex holds the last recorded selection, so repeated change events
 * on the same tab are not checked again.
 */
using Dorleria.NetExam.Infrastructure.Extensions;
using Dorleria.NetExam.Shared;
using System;
using System.Windows.Controls;
using Common.NetExam;
using NetExam.DB;

namespace NetExam.Controls.Crane
{
    public partial class InstructorPage : Page
    {
        /// <summary>
        /// Starts at -1 so that the first selection of index 1 counts as a switch.
        /// </summary>
        private int LastIndex = -1;
        public InstructorPage()
        {
            InitializeComponent();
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
                    // The reset is queued on the dispatcher, so it runs after this selection
                    // change has finished. When it runs, this handler fires again and records 0.
                    this.Dispatcher.BeginInvoke(
                        new System.Action(() =>
                        {
                            // Если срок лицензии истек, то вкладку Занятие будет закрыта.
                            tabControl.SelectedIndex = 0;
                        }));
                }
            }

            LastIndex = tabControl.SelectedIndex;
        }

        private bool IsTabControlSwitchedToLesson(TabControl tabControl)
        {
            // True only for index 1 reached from a different recorded index. For example, 0 then 1
            // gives true; 1 then 1 gives false.
            return tabControl.SelectedIndex == 1 && !(tabControl.SelectedIndex == LastIndex);
        }

    }

}
