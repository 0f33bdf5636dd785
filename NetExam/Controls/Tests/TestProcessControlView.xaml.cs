using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Tests
{
    /// <summary>
    /// Ход тестирования: блоки вопросов с ответами курсанта
    /// </summary>
    public partial class TestProcessControlView : UserControl
    {
        public TestProcessControlView()
        {
            InitializeComponent();
        }
    }
}
