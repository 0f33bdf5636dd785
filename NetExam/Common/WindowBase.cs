/*
 * Base window whose FitToScreen shrinks a window in normal state to the screen work area and moves
 * it back inside that area.
 */
using System.Windows;

namespace Dorleria.NetExam.Common
{
    /// <summary>
    /// Окно, которое не выходит за рабочую область экрана
    /// </summary>
    public class WindowBase : Window
    {
        protected void FitToScreen()
        {
            if (WindowState != WindowState.Normal)
            {
                return;
            }

            var area = SystemParameters.WorkArea;
            Width = System.Math.Min(ActualWidth, area.Width);
            Height = System.Math.Min(ActualHeight, area.Height);
            // Example: with a work area from 0 to 1920, Width 800 and Left 1500, Min gives 1120
            // and Max keeps 1120.
            Left = System.Math.Max(area.Left, System.Math.Min(Left, area.Right - Width));
            Top = System.Math.Max(area.Top, System.Math.Min(Top, area.Bottom - Height));
        }
    }
}
