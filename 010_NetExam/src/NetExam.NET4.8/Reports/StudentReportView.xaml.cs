using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.RtfRendering;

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
