/*
 * Converts image names between the stored form and the data-layer form. Going forward prefixes '$'
 * and turns backslashes into slashes; going back strips one leading '$' and restores backslashes,
 * so a\b.png becomes $a/b.png and then a\b.png again. Null becomes empty.
 */
namespace Dorleria.Utilities.Catalogizer.Data.Extensions;

public static class StringExtensions
{
    public static string NormalizeImageName(this string? source)
    {
        if (source != null)
        {
            return '$' + source.Replace('\\', '/');
        }

        return string.Empty;
    }

    public static string NormalizeImageNameBack(this string? source)
    {
        if (source != null)
        {
            return (source.Length > 0 && source[0] == '$' ? source[1..] : source).Replace('/', '\\');
        }

        return string.Empty;
    }
}
