// Stand-in for the maker's Dorleria.Toolkit (not public): ILocalizationService.

namespace Dorleria.Toolkit.Localization
{
    public interface ILocalizationService
    {
        /// <summary>The text for the resource key in the current language, or the default value.</summary>
        string GetValueOrDefault(string key, string defaultValue = null);
    }
}
