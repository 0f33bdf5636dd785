/*
 * Code-behind for a WPF user control; its only constructor loads the XAML-defined content through
 * InitializeComponent and adds no logic of its own.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.RtfRendering;

namespace Dorleria.NetExam.Reports
{
    using System.Windows.Controls;

    using NLog;

    /// <summary>Логика взаимодействия для StudentReportView.xaml</summary>
    public partial class StudentReportView : UserControl
    {
        public StudentReportView()
        {
            InitializeComponent();
        }

    }
}
