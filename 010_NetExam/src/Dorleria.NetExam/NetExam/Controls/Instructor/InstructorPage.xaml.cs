/*
 * Hosts the instructor tabs and swaps the test list for a test editor on request. Only changes of
 * the main TabControl are handled, and in net mode the first tab is skipped. Entering the second
 * tab from another tab checks the school licence and refreshes the test controls. The editor is
 * built with the requested ticket, added to the grid, and removed when it asks to close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Controls.Tests;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.WPF.Localization;
using Catel.IoC;
using CreateTestListControl = Dorleria.NetExam.Controls.Instructor.TestEditorView;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Interaction logic for InstructorPage.xaml
    /// </summary>
    public partial class InstructorPage
    {
        public InstructorPage(ISchoolService schoolService)
        {
            _schoolService = schoolService;

            InitializeComponent();

            group.Header = LocalizationService.Instance.GetValueOrDefault("InstructorPage.Group", "Группы");
            lesson.Header = LocalizationService.Instance.GetValueOrDefault("InstructorPage.Lesson", "Зачет / Обучение");            
        }

        private readonly ISchoolService _schoolService;

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            // SelectionChanged bubbles up from lists and combo boxes inside the tabs, so changes
            // that did not come from tcMain itself are ignored.
            if (!Equals(e.OriginalSource, tcMain))
            {
                return;
            }

            TabControl tabControl = sender as TabControl;

            if (App.Current.IsNetMode() && tabControl.SelectedIndex == 0)
            {
                // LastIndex is set first so that both the nested SelectionChanged raised by this
                // assignment and the check below see tab 1 as already current.
                LastIndex = 1;
                tabControl.SelectedIndex = 1;
            }

            if (tabControl.SelectedIndex == 1 && tabControl.SelectedIndex != LastIndex)
            {
                School school = _schoolService.GetSchool();

                // A licence counts as expired only when both dates are set and the end is in the
                // past; the user is then sent back to the first tab.
                if (school.LicDtBegin != null && 
                    school.LicDtEnd != null && school.LicDtEnd < DateTime.Now)
                {                                        
                    Common.MsgWindow.Show(Common.MessageText.SchoolEndLicense);

                    tabControl.SelectedIndex = 0;
                }

                if (TestSettings.Current?.Visibility == System.Windows.Visibility.Visible)
                {
                    //При смене вкладки обновляем данные на форме
                    TestSettings.Current.UpdateData();
                }
                
                //При смене вкладки обновляем данные на форме
                TestControl.Current.UpdateData();

                GC.Collect();
            }

            LastIndex = tabControl.SelectedIndex;
        }

        /// <summary>
        /// Starts at -1 so the first visit to tab 1 always counts as a change.
        /// </summary>
        private int LastIndex = -1;

        private void TestsListControl_OnCreateTestRequested(object sender, Dorleria.Toolkit.Patterns.EventAggregator.DataEventArgs<Ticket> e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            testsControl.Visibility = Visibility.Collapsed;

            // The ticket is passed to the editor's constructor, and its remaining parameters are
            // filled from the IoC container.
            _createTestListControl = Catel.IoC.TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<CreateTestListControl>(e.Value);
            _createTestListControl.CloseCreateTestRequest += CreateTestControl_OnCloseCreateTestRequest;

            instructorGrid.Children.Add(_createTestListControl);
        }

        private void CreateTestControl_OnCloseCreateTestRequest(object sender, EventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            testsControl.Visibility = Visibility.Visible;
            instructorGrid.Children.Remove(_createTestListControl);
            // Unsubscribing means the removed editor no longer holds a reference to this page.
            _createTestListControl.CloseCreateTestRequest -= CreateTestControl_OnCloseCreateTestRequest;
            _createTestListControl = null;
        }

        private CreateTestListControl _createTestListControl;
    }
}
