/*
 * Modal message box with Yes, No, OK and close buttons, localized in the constructor. The Show
 * overloads hide buttons according to MsgWindowType and return the ShowDialog result: Yes and OK
 * give true, while No and close give false. Progress requests go instead to an IMsgWindowService
 * resolved from Catel's ServiceLocator, and the static Close also acts on that service.
 * ShowProgress only builds a window with every button hidden and leaves showing and closing it to
 * the caller.
 */
using System.Windows;
using Catel.IoC;
using System.Windows.Input;

namespace Dorleria.NetExam.Common
{
    /// <summary>
    /// Логика взаимодействия для MsgWindow.xaml
    /// </summary>
    public partial class MsgWindow : Window
    {
        public MsgWindow()
        {
            InitializeComponent();
            btn_yes.Content = Common.Language.Instance.Get("MsgWindow.Yes", "Да");
            btn_no.Content = Common.Language.Instance.Get("MsgWindow.No", "Нет");
            btn_ok.Content = Common.Language.Instance.Get("MsgWindow.Ok", "OK");
        }

        /// <summary>
        /// When Owner is null, the application's main window becomes the owner, so the box still
        /// centres on and stays above it.
        /// </summary>
        public static bool? Show(Window Owner, string Msg, string Title = "", MsgWindowType MsgType = MsgWindowType.Informaton)
        {
            // Progress is handed to the service before any window is built, so no MsgWindow is
            // created for that type.
            if (MsgType == MsgWindowType.Progress)
                return ServiceLocator.Default.ResolveType<IMsgWindowService>().Show(Owner, Msg, Title, MsgType);
            MsgWindow msg = new MsgWindow();
            if(Owner == null)
            {
                msg.Owner = Application.Current.MainWindow;
            }
            else
            {
                msg.Owner = Owner;
            }
            msg.tbText.Text = Msg;
            switch (MsgType)
            {
                // Question and OkCancel leave only Yes and No, while Informaton and Warning leave
                // only OK; the close button stays visible in these cases.
                case MsgWindowType.Question:
                case MsgWindowType.OkCancel:
                    msg.btn_ok.Visibility = Visibility.Hidden;
                    break;
                case MsgWindowType.Informaton:
                case MsgWindowType.Warning:
                    msg.btn_yes.Visibility = Visibility.Hidden;
                    msg.btn_no.Visibility = Visibility.Hidden;
                    break;
                case MsgWindowType.Progress:
                    msg.btn_ok.Visibility = Visibility.Hidden;
                    msg.btn_yes.Visibility = Visibility.Hidden;
                    msg.btn_no.Visibility = Visibility.Hidden;
                    msg.btn_close.Visibility = Visibility.Hidden;
                    break;
                default:
                    break;
            }
            // Blocks until a button handler sets DialogResult, for example true from OK or false
            // from the close button.
            return msg.ShowDialog();
        }

        /// <summary>
        /// The window is returned without being shown and without an owner, so the caller decides
        /// how to display it and must close it itself.
        /// </summary>
        public static MsgWindow ShowProgress(string msg)
        {
            // The nested initializers change properties on controls that the constructor has
            // already created through InitializeComponent, rather than replacing those controls.
            return new MsgWindow()
            {
                tbText =
                {
                    Text = msg
                },
                btn_ok =
                {
                    Visibility = Visibility.Hidden,
                },
                btn_yes =
                {
                    Visibility = Visibility.Hidden,
                },
                btn_no =
                {
                    Visibility = Visibility.Hidden,
                },
                btn_close =
                {
                    Visibility = Visibility.Hidden,
                }
            };
        }

        /// <summary>
        /// The main window is used as owner only if it exists and is visible, so a message shown
        /// while it is hidden or unset appears without an owner.
        /// </summary>
        public static bool? Show(string Msg, string Title = "", MsgWindowType MsgType = MsgWindowType.Informaton)
        {
            if (MsgType == MsgWindowType.Progress)
                return ServiceLocator.Default.ResolveType<IMsgWindowService>().Show(Msg, Title, MsgType);
            MsgWindow msg = new MsgWindow();
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.Visibility == Visibility.Visible)
            {
                msg.Owner = Application.Current.MainWindow;
            }
            msg.tbText.Text = Msg;
            switch (MsgType)
            {
                case MsgWindowType.Informaton:
                case MsgWindowType.Warning:
                    msg.btn_yes.Visibility = Visibility.Hidden;
                    msg.btn_no.Visibility = Visibility.Hidden;
                    break;
                case MsgWindowType.Question:
                case MsgWindowType.OkCancel:
                    msg.btn_ok.Visibility = Visibility.Hidden;
                    break;
            }            
            return msg.ShowDialog();
        }

        /// <summary>
        /// Закрывает окно ожидания
        /// </summary>
        public static new void Close()
        {
            ServiceLocator.Default.ResolveType<IMsgWindowService>().Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult ends the ShowDialog call with this value and closes the
            // window.
            DialogResult = false;
        }

        private void btn_yes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
  
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
