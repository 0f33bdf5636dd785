// Stand-in for the maker's Dorleria.Toolkit (not public): StringExtensions.
using System;

namespace Dorleria.Toolkit.Extensions
{
    public static class StringExtensions
    {
        /// <summary>The part of the string that lies inside [startIndex, startIndex + length); empty for null.</summary>
        public static string SubstringSafe(this string value, int startIndex, int length)
        {
            if (string.IsNullOrEmpty(value) || startIndex >= value.Length) return string.Empty;
            return value.Substring(startIndex, Math.Min(length, value.Length - startIndex));
        }
    }
}
