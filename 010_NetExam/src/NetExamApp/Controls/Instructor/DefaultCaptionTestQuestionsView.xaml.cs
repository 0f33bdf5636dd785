/*
 * Code-behind for a WPF user control whose only work is loading its XAML-defined content in the
 * constructor.
 */
using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Interaction logic for DefaultCaptionTestQuestionsView.xaml
    /// </summary>
    public partial class DefaultCaptionTestQuestionsView : UserControl
    {
        public DefaultCaptionTestQuestionsView()
        {
            InitializeComponent();
        }
    }
}
