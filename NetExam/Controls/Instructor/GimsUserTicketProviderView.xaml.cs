using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Свойства теста ГИМС: название, тип судна или район плавания, тема
    /// </summary>
    public partial class GimsUserTicketProviderView : UserControl
    {
        public GimsUserTicketProviderView()
        {
            InitializeComponent();
        }
    }
}
