using System;
using System.Windows;

namespace Dorleria.NetExam
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Показывает окно прозрачным и делает его видимым, когда его содержимое уже отрисовано
        /// </summary>
        public static void NoFlickeringShow(this Window window)
        {
            var opacity = window.Opacity;
            EventHandler rendered = null;
            rendered = (sender, e) =>
            {
                window.ContentRendered -= rendered;
                window.Opacity = opacity;
            };
            window.ContentRendered += rendered;
            window.Opacity = 0;
            window.Show();
        }
    }
}
