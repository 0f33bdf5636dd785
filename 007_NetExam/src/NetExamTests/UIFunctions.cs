using NetExam;
using System.Windows;
using System.Windows.Controls;

namespace UIFunc
{
    public class UIFunctions
    {
        /// <summary>
        /// Рекурсивное нахождение заданного (по типу) родительского контейнера. 
        /// </summary>
        /// <param name="child">Дочерний объект.</param>
        /// <param name="findType">Тип родительского объекта, который ищем.</param>
        /// <returns>Объект, который нашли.</returns>
        public static FrameworkElement FindParent(FrameworkElement child, System.Type findType)
        {
            // Проверяем логического родителя.
            if (child.Parent != null && child.Parent.GetType() == findType)
            {
                return child.Parent as FrameworkElement;
            }
            // Проверяем физического родителя.
            if (child.TemplatedParent != null &&
            child.TemplatedParent.GetType() == findType)
            {
                return child.TemplatedParent as FrameworkElement;
            }

            // Проверяем, если логический родитель не найден рекурсивно ищем контейнер дальше.
            if (child.Parent != null)
            {
                return FindParent(child.Parent as FrameworkElement, findType);
            }

            // Проверяем, если физический родитель не найден рекурсивно ищем контейнер дальше.
            if ((child as FrameworkElement).TemplatedParent != null)
            {
                return FindParent((child as FrameworkElement).TemplatedParent as FrameworkElement, findType);
            }

            return null;
        }

        public static void SelectListBoxItem(FrameworkElement child)
        {
            var lbItem = FindParent(child, typeof(ListBoxItem)) as ListBoxItem;
            if (lbItem != null)
            {
                lbItem.IsSelected = true;
            }
        }
    }
}
