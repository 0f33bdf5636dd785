// Stand-in for the maker's Dorleria.Toolkit (not public): ILocalizationProvider, the source of the texts.

namespace Dorleria.Toolkit.Localization
{
    public interface ILocalizationProvider
    {
        bool TryGetValue(string key, out string value);
    }
}
