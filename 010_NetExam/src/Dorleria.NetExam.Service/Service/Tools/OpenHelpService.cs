/*
 * Opens the Help.pdf next to the application through the shell, so the system's associated viewer
 * shows it. A false return from Start is only logged as a warning. Exceptions, such as a missing
 * file or no associated program, are logged and shown in a message box. Disposing the Process
 * object leaves the opened viewer running.
 */
using System;
using System.Diagnostics;
using System.IO;
using Dorleria.Toolkit.WPF.Localization;
using Dorleria.NetExam.Common;
using SharedNetExam;

namespace Dorleria.NetExam.Service
{
    public static class OpenHelpService
    {
        public static void OpenHelp()
        {
            using (Process openHelp = new Process())
            {
                try
                {
                    openHelp.StartInfo.UseShellExecute = true;
                    openHelp.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help.pdf");
                    openHelp.StartInfo.CreateNoWindow = true;
                    if (!openHelp.Start())
                    {
                        NLoggerWrapper.Warning("Не удалось открыть файл \"Help.pdf\"");
                    }
                }
                catch (Exception ex)
                {
                    NLoggerWrapper.Exception(ex);
                    MsgWindow.Show(LocalizationService.Instance.GetValueOrDefault("Error when starting the process \"Help.pdf\": " + ex.Message, "Ошибка при запуске процесса \"Help.pdf\": " + ex.Message));
                }

            }
        }
    }
}
