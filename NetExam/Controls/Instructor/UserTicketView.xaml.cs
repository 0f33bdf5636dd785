using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Тест пользователя в списке тестов
    /// </summary>
    public partial class UserTicketView : UserControl
    {
        public UserTicketView()
        {
            InitializeComponent();
        }
    }
}
