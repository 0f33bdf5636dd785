/*
 * Page with two localized tabs that reloads the archive control only when the user newly switches
 * to the second tab, using the previously selected index to detect the switch.
 */
using Dorleria.Utilities.Data;
using NetExam.Common;
using NetExam.DB;
using System.Windows;
using System.Windows.Controls;

namespace NetExam.Controls.Inspector
{
  public partial class InspectorPage : Page
  {
    /// <summary>
    /// Starts at -1 so the first selection of tab 1 counts as a change.
    /// </summary>
    private int last = -1;
    public InspectorPage()
    {
      InitializeComponent();
      exam.Header = Common.Language.Instance.Get("InspectorPage.Exam", "Экзамен");
      archives.Header = Common.Language.Instance.Get("InspectorPage.Archive", "Архив");
    }

    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Repeated events while tab 1 stays selected don't trigger another reload.
      if (this.tcMain.SelectedIndex == 1 && this.tcMain.SelectedIndex != this.last)
      {
        this.ctrlArchive.ReloadData();
      }
      this.last = this.tcMain.SelectedIndex;
    }
  }
}
