/*
 * Shows one progress window at a time, owned by the main window, which stays disabled while the
 * progress window is open. A static field holds that window: ShowProgress creates it on the first
 * call and afterwards only replaces its text. CloseProgress closes and clears it, then re-enables
 * the main window even if no progress window was open.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Dorleria.NetExam.Common;
using Application = System.Windows.Application;

namespace Dorleria.NetExam.Forms
{
   public partial class ProgressForm : Window
   {
      #region Вспомогательные

      static ProgressForm progressFrm;

      private ProgressForm()
      {
         InitializeComponent();
         tbText.Text = Common.Language.Instance.Get("ProgressForm.Text", "Подождите ...");
      }

      /// <summary>
      /// Показать ProgressForm
      /// </summary>
      public static void ShowProgress(String Msg)
      {
         if (progressFrm == null)
         {
            progressFrm = new ProgressForm();
            progressFrm.Owner = Application.Current.MainWindow;
            progressFrm.Show();
            // Disabling the owner blocks input to the main window, because Show is modeless and
            // does not block by itself.
            Application.Current.MainWindow.IsEnabled = false;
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
         Application.Current.MainWindow.IsEnabled = true;
      }

      #endregion
   }
}
