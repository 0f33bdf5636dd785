// Stand-in for the maker's Dorleria.Toolkit (not public): LocalizableString.
using System.Globalization;

namespace Dorleria.Toolkit.Localization
{
    public class LocalizableString
    {
        private object[] _formatArguments;

        private LocalizableString(string resourceId, string defaultValue)
        {
            ResourceID = resourceId; DefaultValue = defaultValue;
        }

        public string ResourceID { get; }
        public string DefaultValue { get; }

        public static LocalizableString Create(string resourceId, string defaultValue) => new LocalizableString(resourceId, defaultValue);

        public void SetFormatArguments(params object[] arguments) => _formatArguments = arguments;

        /// <summary>The text looked up by the localization service (default value when absent), formatted.</summary>
        public string ToString(ILocalizationService localizationService)
            => Format(localizationService == null || ResourceID == null ? DefaultValue : localizationService.GetValueOrDefault(ResourceID, DefaultValue));

        public override string ToString() => ToString(null);

        public static implicit operator string(LocalizableString value) => value?.ToString();

        public static explicit operator LocalizableString(string text) => text == null ? null : new LocalizableString(null, text);

        private string Format(string text)
            => _formatArguments == null || _formatArguments.Length == 0 ? text : string.Format(CultureInfo.CurrentCulture, text, _formatArguments);
    }
}
