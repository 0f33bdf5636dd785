/*
 * Code-behind for a WPF user control that only loads its XAML-defined content when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleria.NetExam.Controls.Tests
{
    /// <summary>
    /// Interaction logic for DefaultTestView.xaml
    /// </summary>
    public partial class DefaultTestView : UserControl
    {
        public DefaultTestView()
        {
            InitializeComponent();
        }
    }
}
