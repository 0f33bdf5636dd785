/*
 * Defines a SettingsWindow subclass that adds no behaviour beyond loading its XAML.
 */
using Dorleria.Toolkit.WPF.Extensions;
using NetExamCommonUI.Windows;

namespace Dorleria.NetExam.Forms
{
    /// <summary>
    /// Interaction logic for ServerConnectionForm.xaml
    /// </summary>
    public partial class ServerConnectionForm : SettingsWindow
    {
        public ServerConnectionForm()
        {
            // Builds the controls declared in the XAML; without it the window stays empty.
            InitializeComponent();
        }
    }
}
