/*
 * WPF application base that allows one running copy per assembly name through a named mutex. A
 * later start exits unless its arguments contain --noDuplicateCheck.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Dorleria.NetExam.Common
{
    /// <summary>
    /// Приложение: одна копия программы (перезапуск передаёт --noDuplicateCheck)
    /// </summary>
    public class Application : System.Windows.Application
    {
        private static Mutex s_instanceMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            s_instanceMutex = new Mutex(true, GetType().Assembly.GetName().Name + "InstanceMutex", out var createdNew);
            // createdNew is false when a mutex of that name already exists, that is, when another
            // copy holds it.
            if (!createdNew && !e.Args.Contains("--noDuplicateCheck"))
            {
                Environment.Exit(0);
            }

            base.OnStartup(e);
        }
    }
}
