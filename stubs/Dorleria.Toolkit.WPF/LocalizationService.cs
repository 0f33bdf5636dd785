// Stand-in for the maker's Dorleria.Toolkit.WPF (not public): LocalizationService.
using Dorleria.Toolkit.Localization;

namespace Dorleria.Toolkit.WPF.Localization
{
    /// <summary>Texts from the localization provider; the default value where it has none. The last one made is Instance.</summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly ILocalizationProvider _provider;

        public LocalizationService(ILocalizationProvider provider = null)
        {
            _provider = provider;
            Instance = this;
        }

        public static LocalizationService Instance { get; private set; } = new LocalizationService();

        public string GetValueOrDefault(string key, string defaultValue)
            => _provider != null && _provider.TryGetValue(key, out var value) ? value : defaultValue;
    }
}
