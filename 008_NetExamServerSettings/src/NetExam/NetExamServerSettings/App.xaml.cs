/*
 * Starts the WPF application. It merges a theme's colour and brush resource dictionary into the
 * application resources, then runs the base startup, then runs a Catel bootstrapper.
 */
using Catel.IoC;
using Catel.MVVM;
using Dorleria.NetExam.Common;
using NetExamCommonUI.Services;
using System;
using System.Windows;
using Catel.Services;

namespace NetExamServerSettings
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Dorleria.NetExam.Common.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            var bootstrapper = new ApplicationBootstrapper();

            // The theme is merged before the bootstrapper runs, so the brushes are already in the
            // application resources when it builds its window.
            ChangeTheme();

            base.OnStartup(e);

            // This will run the bootstrapper and initialize Catel
            bootstrapper.Run();
        }

        private void ChangeTheme()
        {
            // The theme folder comes from CommonConfiguration.ThemeStyleName, so each theme name
            // selects a Resources subfolder of the NetExam assembly.
            var uri = new Uri("/NetExam;component/Resources/" + CommonConfiguration.ThemeStyleName + "/Colours_Brushes.xaml",
                        UriKind.RelativeOrAbsolute);
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
        }
    }
}
