/*
 * Keeps at most one progress window, owned by and shown over the main window. The first
 * ShowProgress call creates it and disables the main window, later calls only change its text, and
 * CloseProgress closes it and re-enables the main window.
 */
using Common.NetExam;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.WPF.Localization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NetExam.Forms
{
    /// <summary>
    /// Логика взаимодействия для ProgressForm.xaml
    /// </summary>
    public partial class ProgressForm : Window
    {


        /// <summary>
        /// Shared instance; null means no progress window is open.
        /// </summary>
        private static ProgressForm progressFrm;

        private ProgressForm()
        {
            InitializeComponent();

            tbText.Text = LocalizationService.Instance.GetValueOrDefault("ProgressForm.QuestionText", "Подождите ...");
        }
        public static void ShowProgress(string Msg)
        {
            if (progressFrm == null)
            {
                progressFrm = new ProgressForm();
                progressFrm.Owner = App.Current.MainWindow;
                progressFrm.Show();

                // The main window stays disabled until CloseProgress runs.
                App.Current.MainWindow.IsEnabled = false;
            }

            progressFrm.tbText.Text = Msg;
        }
        public static void CloseProgress()
        {
            if (progressFrm != null)
            {
                progressFrm.Close();
                progressFrm = null;
            }
            // Runs even when no window was open, so the main window is re-enabled on every call.
            App.Current.MainWindow.IsEnabled = true;
        }
    }


}
