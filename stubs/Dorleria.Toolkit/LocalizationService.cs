// Stand-in for the maker's Dorleria.Toolkit (not public): LocalizationService (no language files in the repository).

namespace Dorleria.Toolkit.Localization
{
    public class LocalizationService : ILocalizationService
    {
        public static LocalizationService Instance { get; } = new LocalizationService();

        public string GetValueOrDefault(string key, string defaultValue) => defaultValue;
    }
}
