using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Заголовок вопросов редактируемого теста ГИМС
    /// </summary>
    public partial class GimsCaptionEditorQuestionsView : UserControl
    {
        public GimsCaptionEditorQuestionsView()
        {
            InitializeComponent();
        }
    }
}
