using System.Globalization;
using System.Resources;

namespace Dorleria.NetExam.Properties
{
    /// <summary>
    /// Шаблоны (XAML) таблиц карточки практического экзамена из Resources.resx
    /// </summary>
    internal class Resources
    {
        private static ResourceManager s_resourceManager;

        internal static ResourceManager ResourceManager =>
            s_resourceManager ??= new ResourceManager("Dorleria.NetExam.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string CardPractik1 => ResourceManager.GetString(nameof(CardPractik1), Culture);

        internal static string CardPractik2 => ResourceManager.GetString(nameof(CardPractik2), Culture);

        internal static string CardPractik2_template_marks_row => ResourceManager.GetString(nameof(CardPractik2_template_marks_row), Culture);

        internal static string CardPractikControl => ResourceManager.GetString(nameof(CardPractikControl), Culture);

        internal static string CardPractik_control_template_marks_row => ResourceManager.GetString(nameof(CardPractik_control_template_marks_row), Culture);
    }
}
