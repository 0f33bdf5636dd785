/*
 * Code-behind for a print filter control that loads its XAML and passes the tree view's selected
 * test to the PrintStudentFormFilterViewModel in its DataContext.
 */
using Dorleria.NetExam.Reports;
using Dorleria.NetExam.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Dorleria.NetExam.Forms
{
    /// <summary>
    /// Interaction logic for PrintStudentFormFilterView.xaml
    /// </summary>
    public partial class PrintStudentFormFilterView : UserControl
    {
        public PrintStudentFormFilterView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A selected node that is not a TestTreeItemViewModel sets SelectedTest to null, and a
        /// DataContext of another type throws on the cast.
        /// </summary>
        private void TvTests_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((PrintStudentFormFilterViewModel)DataContext).SelectedTest = e.NewValue as TestTreeItemViewModel;
        }
    }
}
