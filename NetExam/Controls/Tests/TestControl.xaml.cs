using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Dorleria.NetExam.ViewModels;

namespace Dorleria.NetExam.Controls.Tests
{
    /// <summary>
    /// Зачет / экзамен: настройки, распределение курсантов по рабочим местам и ход тестирования
    /// </summary>
    public partial class TestControl : UserControl
    {
        public TestControl()
        {
            InitializeComponent();
            Current = this;
        }

        public static TestControl Current { get; private set; }

        private TestControlViewModel ViewModel => DataContext as TestControlViewModel;

        /// <summary>
        /// Рабочие места занятия
        /// </summary>
        public IEnumerable<TestViewModel> TestObjects => ViewModel?.TestList ?? Enumerable.Empty<TestViewModel>();

        /// <summary>
        /// Идет тестирование
        /// </summary>
        public bool IsStart => ViewModel?.IsStarted == true;

        public LessonControlType LessonControlType =>
            ViewModel?.TestControlModel?.IsExam == true ? LessonControlType.Inspector : LessonControlType.Instructor;

        /// <summary>
        /// Завершает занятие; false, если оно не завершено
        /// </summary>
        public bool EndSession()
        {
            ViewModel?.EndSessionCommand.Execute();
            return !IsStart;
        }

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
