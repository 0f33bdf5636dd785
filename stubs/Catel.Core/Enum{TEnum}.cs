// Stand-in for Catel.Core 4 (not served): Enum<TEnum>.Parse (called by reflection from EnumToBoolConverter).
namespace Catel
{
    public static class Enum<TEnum>
        where TEnum : struct
    {
        public static TEnum Parse(string input, bool ignoreCase = false) => (TEnum)System.Enum.Parse(typeof(TEnum), input, ignoreCase);
    }
}
