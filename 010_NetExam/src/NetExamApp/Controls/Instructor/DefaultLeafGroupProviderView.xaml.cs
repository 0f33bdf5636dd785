/*
 * Code-behind for a WPF user control that holds no logic of its own and only loads its
 * XAML-defined content when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using NetExamService;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Interaction logic for DefaultLeafGroupProviderView.xaml
    /// </summary>
    public partial class DefaultLeafGroupProviderView : UserControl
    {
        public DefaultLeafGroupProviderView()
        {
            InitializeComponent();
        }
    }
}
