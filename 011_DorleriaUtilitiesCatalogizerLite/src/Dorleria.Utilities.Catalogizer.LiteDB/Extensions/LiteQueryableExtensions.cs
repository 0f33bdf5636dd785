/*
 * Filters question queries by a search string that matches question text, or matches Id or
 * StableId when the string parses as a GUID.
 */
using LiteDB.Async;
using RalveVex.SharedDTO;
using static Dorleria.Utilities.DataAccessKit.LiteDb.Extensions.LiteQueryableAsyncExtensions;

namespace Dorleria.Utilities.Catalogizer.LiteDB.Extensions.LiteQueryableExtensions;

public static class LiteQueryableAsyncExtensions {
    public static ILiteQueryableAsync<Question> FilterQuestions(
        this ILiteQueryableAsync<Question> query, string? search)
    {
        Guid? possibleGuid = Guid.TryParse(search, out var g) ? g : null;

        // The flag is false for a null or empty search. The string "abc" gives no GUID, so only
        // the text test can match it.
        return query.WhereIf(!string.IsNullOrEmpty(search), it =>
            it.Text.Contains(search!)
            || possibleGuid != null && (it.Id == possibleGuid || it.StableId == possibleGuid));
    }
}
