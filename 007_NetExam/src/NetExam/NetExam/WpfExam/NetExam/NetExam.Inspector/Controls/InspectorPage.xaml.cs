/*
 * Localizes the exam and archive tab headers, using Russian defaults when no value is found. The
 * archive control's data is reloaded whenever tab index 1 is selected from a different tab; last
 * starts at -1.
 */
using System.Windows.Controls;

namespace NetExam.Controls
{
    public partial class InspectorPage : Page
    {
        private int last = -1;
        public InspectorPage()
        {
            InitializeComponent();

            exam.Header = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("InspectorPage.Exam", "Экзамен");
            archives.Header = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("InspectorPage.Archive", "Архив");
        }

        private void TabControl_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            if (tcMain.SelectedIndex == 1 && tcMain.SelectedIndex != last)
            {
                ctrlArchive.ReloadData();
            }

            last = tcMain.SelectedIndex;
        }

    }
}
