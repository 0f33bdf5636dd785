// Stand-in for the maker's Dorleria.Toolkit.WPF (not public): Ancestors of an element.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Dorleria.Toolkit.WPF.Extensions
{
    public static class VisualTreeExtensions
    {
        /// <summary>The parents of the element of type T, nearest first (visual tree, else logical tree).</summary>
        public static IEnumerable<T> Ancestors<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = Parent(element); parent != null; parent = Parent(parent))
                if (parent is T match)
                    yield return match;
        }

        private static DependencyObject Parent(DependencyObject element)
            => (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
    }
}
