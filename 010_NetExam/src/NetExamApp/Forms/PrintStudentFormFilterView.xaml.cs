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
    }
}
