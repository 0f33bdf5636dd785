/*
 * Hosts the exam and archive tabs and reloads the archive page only when the user switches to the
 * archive tab from a different tab.
 */
#region

using System.Windows.Controls;
using Dorleria.Toolkit.WPF.Localization;

#endregion

namespace Dorleria.NetExam.Controls.Inspector
{
    /// <summary>
    ///     Логика взаимодействия для InspectorPage.xaml
    /// </summary>
    public partial class InspectorPage : Page
    {
        /// <summary>
        /// Index of the previously selected tab. It starts at -1, so the first switch to the
        /// archive tab always reloads.
        /// </summary>
        private int last = -1;

        public InspectorPage()
        {
            InitializeComponent();

            exam.Header = LocalizationService.Instance.GetValueOrDefault("InspectorPage.Exam", "Экзамен");
            archives.Header = LocalizationService.Instance.GetValueOrDefault("InspectorPage.Archive", "Архив");
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from list boxes inside the tabs, and comparing with
            // last keeps those events from reloading the archive again.
            if (tcMain.SelectedIndex == 1)
                if (tcMain.SelectedIndex != last)
                {
                    ctrlArchive.ReloadData();
                }

            last = tcMain.SelectedIndex;
        }
    }
}
