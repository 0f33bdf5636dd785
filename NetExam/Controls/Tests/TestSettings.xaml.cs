using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Tests
{
    /// <summary>
    /// Настройки зачета / экзамена
    /// </summary>
    public partial class TestSettings : UserControl
    {
        public TestSettings()
        {
            InitializeComponent();
            Current = this;
        }

        public static TestSettings Current { get; private set; }

        /// <summary>
        /// Перечитывает данные формы из модели представления
        /// </summary>
        public void UpdateData()
        {
            var dataContext = DataContext;
            DataContext = null;
            DataContext = dataContext;
        }
    }
}
