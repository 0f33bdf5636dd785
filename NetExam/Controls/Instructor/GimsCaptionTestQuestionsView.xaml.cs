/*
 * Code-behind of the GIMS test questions caption control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Заголовок вопросов теста ГИМС
    /// </summary>
    public partial class GimsCaptionTestQuestionsView : UserControl
    {
        public GimsCaptionTestQuestionsView()
        {
            InitializeComponent();
        }
    }
}
