using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Мои тесты: темы, тесты и вопросы выбранного теста
    /// </summary>
    public partial class TestListView : UserControl
    {
        public TestListView()
        {
            InitializeComponent();
        }
    }
}
