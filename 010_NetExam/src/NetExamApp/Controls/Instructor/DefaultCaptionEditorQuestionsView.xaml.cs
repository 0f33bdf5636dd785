/*
 * Code-behind for a WPF user control whose only work is loading its XAML-defined content in the
 * constructor.
 */
using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Interaction logic for DefaultCaptionEditorQuestionsView.xaml
    /// </summary>
    public partial class DefaultCaptionEditorQuestionsView : UserControl
    {
        public DefaultCaptionEditorQuestionsView()
        {
            InitializeComponent();
        }
    }
}
