namespace Dorleria.NetExam.Common
{
    /// <summary>
    /// Ввод только кириллицей: латиница, набранная в английской раскладке, заменяется буквами русской раскладки
    /// </summary>
    public static class RussianTextValidator
    {
        private const string Latin = "qwertyuiop[]asdfghjkl;'zxcvbnm,.`QWERTYUIOP{}ASDFGHJKL:\"ZXCVBNM<>~";
        private const string Cyrillic = "йцукенгшщзхъфывапролджэячсмитьбюёЙЦУКЕНГШЩЗХЪФЫВАПРОЛДЖЭЯЧСМИТЬБЮЁ";

        /// <summary>
        /// Заменяет символы английской раскладки; true, если текст изменен
        /// </summary>
        public static bool PreventCheeting(ref string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            var chars = text.ToCharArray();
            var changed = false;
            for (var i = 0; i < chars.Length; i++)
            {
                var index = Latin.IndexOf(chars[i]);
                if (index < 0)
                    continue;
                chars[i] = Cyrillic[index];
                changed = true;
            }

            if (changed)
                text = new string(chars);
            return changed;
        }
    }
}
