// Stand-in for the maker's Dorleria.Toolkit.WPF (not public): LocalizableString, a text by resource id.
namespace Dorleria.Toolkit.WPF.Localization
{
    /// <summary>The text of ResourceID from the localization service, DefaultValue where it has none.</summary>
    public class LocalizableString
    {
        public string ResourceID { get; set; }

        public string DefaultValue { get; set; }

        public override string ToString() => LocalizationService.Instance.GetValueOrDefault(ResourceID, DefaultValue);

        public static implicit operator string(LocalizableString value) => value?.ToString();
    }
}
