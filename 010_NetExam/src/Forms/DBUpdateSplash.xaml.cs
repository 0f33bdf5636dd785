/*
 * Shows a splash window while a background task runs, driven by a DBUpdateSplashViewModel built
 * from that task. The static Show methods create the view model and the window, subscribe the
 * window to the view model's property changes, and show it either modally or not. The window
 * refuses to close until the view model raises a DialogResult change; it then takes that result,
 * disposes the view model and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using System.Threading.Tasks;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.WPF.Converters;
using Dorleria.NetExam.ViewModels;
using Property = Dorleria.Toolkit.Extensions.Property;

namespace Dorleria.NetExam.Forms
{
    /// <summary>
    /// Interaction logic for DBUpdateSplash.xaml
    /// </summary>
    public partial class DBUpdateSplash : Window, IDisposable
    {
        /// <summary>
        /// Stays false until the view model reports a DialogResult, so OnClosing cancels every
        /// earlier close request, including one from the user.
        /// </summary>
        private bool _canClose;

        private DBUpdateSplash()
        {
            InitializeComponent();

            MultiBinding multiBinding = new MultiBinding
            {
                Converter = new MultiBoolToOpacityConverter()
            };

            // These bindings have no Source, so both paths resolve against the DataContext, which
            // is the view model assigned in Show.
            multiBinding.Bindings.Add(new Binding("IsVisible"));
            multiBinding.Bindings.Add(new Binding("DialogResult") { Converter = new IsNullConverter() });
            
            this.SetBinding(OpacityProperty, multiBinding);
        }

        public static void Show(Task longRunningTask, bool modal = false, Action onClose = null)
        {
            Show(longRunningTask, TimeSpan.Zero, modal, onClose);
        }

        public static void Show(Task longRunningTask, TimeSpan showAfter, bool modal = false, Action onClose = null)
        {
            // A negative delay is replaced by two seconds; zero is kept and passed on unchanged.
            if (showAfter < TimeSpan.Zero)
                showAfter = TimeSpan.FromSeconds(2);

            DBUpdateSplashViewModel vm = new DBUpdateSplashViewModel(longRunningTask) 
                { ShowAfter = showAfter };

            DBUpdateSplash wnd = new DBUpdateSplash
            {
                DataContext = vm
            };

            // This subscription is removed only through IDisposable.Dispose.
            vm.PropertyChanged += wnd.vm_PropertyChanged;
            onClose.Do(x => wnd.Closed += (sender, e) => x());

            if (modal)
                wnd.ShowDialog();
            else
                wnd.Show();
        }

        void IDisposable.Dispose()
        {
            ViewModel.Do(x => x.PropertyChanged -= vm_PropertyChanged);
        }

        internal DBUpdateSplashViewModel ViewModel => DataContext as DBUpdateSplashViewModel;
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !_canClose;
            base.OnClosing(e);
        }

        private void vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Property.Equals<DBUpdateSplashViewModel>(e, vm => vm.DialogResult))
            {
                _canClose = true;
                // The result is read before the view model is disposed; if there is no view model
                // or its result is null, the value becomes false.
                bool result = ViewModel.Return(
                        x =>
                        {
                            var dialogResult = x.DialogResult;
                            x.Dispose();
                            return dialogResult;
                        },
                        default(bool?)
                    )
                    .GetValueOrDefault();

                // Setting DialogResult throws on a window opened with Show rather than ShowDialog,
                // so non-modal windows fall through to Close.
                try
                {
                    DialogResult = result;
                }
                catch
                {
                    Close();
                }
            }
        }

        private class MultiBoolToOpacityConverter : IMultiValueConverter
        {
            public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Opacity is 1 only when every bound value is true, for example visible and still
                // without a result; otherwise it is 0.001.
                return (value.Cast<Boolean>().All(x => x)) ? (double)1: 0.001;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
