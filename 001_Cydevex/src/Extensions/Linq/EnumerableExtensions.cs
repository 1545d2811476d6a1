/*
 * Adds small LINQ-style helpers over any enumerable.
 */
namespace Cydevex.Extensions.Linq;

public static class EnumerableExtensions
{
    public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();

    /// <summary>
    /// Indices start at 0: ["a","b"] yields (a,0) and (b,1).
    /// </summary>
    public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> source) => source.Select((item, index) => (item, index));

    public static string JoinString(this IEnumerable<string> source, string separator) => string.Join(separator, source);
}
