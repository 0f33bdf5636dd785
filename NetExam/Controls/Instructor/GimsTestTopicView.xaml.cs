using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Тема ГИМС в списке тем
    /// </summary>
    public partial class GimsTestTopicView : UserControl
    {
        public GimsTestTopicView()
        {
            InitializeComponent();
        }
    }
}
