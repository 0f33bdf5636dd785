using System.Windows;

namespace Dorleria.NetExam.Forms
{
    /// <summary>
    /// Распределение курсантов по рабочим местам
    /// </summary>
    public partial class StudentDistribution : Window
    {
        public StudentDistribution()
        {
            InitializeComponent();
        }
    }
}
