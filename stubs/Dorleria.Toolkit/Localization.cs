// Stand-in for Dorleria.Toolkit.Localization: the localization service interface and LocalizableString
// (a resource id with its default text and format arguments).
using System.Globalization;

namespace Dorleria.Toolkit.Localization
{
    public interface ILocalizationService
    {
        /// <summary>The text for the resource key in the current language, or the default value.</summary>
        string GetValueOrDefault(string key, string defaultValue);
    }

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
