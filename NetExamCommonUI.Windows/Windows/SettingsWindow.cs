using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using Catel.MVVM;

namespace NetExamCommonUI.Windows
{
    /// <summary>
    /// A settings dialog: the derived window's fields above, the last connection check's message and the buttons check,
    /// save and cancel (Themes/Generic.xaml). It closes when its view model closes, with the view model's result.
    /// </summary>
    public class SettingsWindow : Window
    {
        static SettingsWindow()
        {
            // Picks the SettingsWindow style from Themes/Generic.xaml; without it the window keeps
            // Window's plain template and has no buttons.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingsWindow), new FrameworkPropertyMetadata(typeof(SettingsWindow)));
        }

        public SettingsWindow()
        {
            // The title follows the view model's Title through the DataContext.
            SetBinding(TitleProperty, new Binding("Title"));
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A replaced view model is unhooked so its closing no longer closes this window.
            if (e.OldValue is ViewModelBase oldViewModel) oldViewModel.ClosedAsync -= OnViewModelClosedAsync;
            if (e.NewValue is ViewModelBase viewModel) viewModel.ClosedAsync += OnViewModelClosedAsync;
        }

        private Task OnViewModelClosedAsync(object sender, ViewModelClosedEventArgs e)
        {
            if (!IsVisible) return Task.FromResult(0);
            // DialogResult can be set only on a modal window, and setting it closes it; without a
            // result the window just closes.
            if (ComponentDispatcher.IsThreadModal && e.Result != null)
                DialogResult = e.Result;
            else
                Close();
            return Task.FromResult(0);
        }
    }
}
