/*
 * Loads program texts from XML files next to the executable: every element that has a key
 * attribute maps that key to the element's text. Lookups fall back to a given default, or to the
 * key itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dorleria.Toolkit.Localization;

namespace Dorleria.NetExam.Common
{
    /// <summary>
    /// Тексты программы из языковых файлов (элементы с атрибутом key) рядом с программой; где текста нет — значение по умолчанию.
    /// </summary>
    public class Language : ILocalizationProvider
    {
        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        public Language()
            : this(new List<string> { "language.xml" })
        {
        }

        public Language(IList<string> files)
        {
            // Each name is resolved against the application base directory, and missing files are
            // skipped. A key that appears again, in the same file or a later one, overwrites the
            // earlier text.
            foreach (var file in files.Select(f => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f)).Where(File.Exists))
                foreach (var element in XDocument.Load(file).Descendants().Where(e => e.Attribute("key") != null))
                    _texts[element.Attribute("key").Value] = element.Value;
        }

        public static Language Instance { get; } = new Language();

        /// <summary>
        /// A null default falls back to the key, so Get("x", null) returns "x" when x is absent.
        /// </summary>
        public string Get(string key, string defaultValue) => TryGetValue(key, out var value) ? value : defaultValue ?? key;

        public string Get(string key) => Get(key, key);

        public bool TryGetValue(string key, out string value) => _texts.TryGetValue(key, out value);
    }
}
