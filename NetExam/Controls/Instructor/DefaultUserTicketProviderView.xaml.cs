using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Свойства теста: название и тема
    /// </summary>
    public partial class DefaultUserTicketProviderView : UserControl
    {
        public DefaultUserTicketProviderView()
        {
            InitializeComponent();
        }
    }
}
