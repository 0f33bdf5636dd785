/*
 * Declares one method that produces a WPF FrameworkElement, with no arguments supplied by the
 * caller.
 */
using System.Windows;

namespace Dorleria.NetExam.Templates
{
    internal interface IFrameworkElementGenerator
    {
        FrameworkElement GetFrameworkElement();
    }
}
