namespace Lib.NetExtension.Extensions;

public static class EnumerableExtensions
{
    public static List<T> ToList<T>(this IEnumerable<T> source, int capacity)
    {
        var list = new List<T>(capacity);
        list.AddRange(source);
        return list;
    }

    public static void RemoveFirst<T>(this IList<T> list) => list.RemoveAt(0);

    /// <summary>
    /// A key that is already there makes Add throw.
    /// </summary>
    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> pairs)
    {
        foreach (var pair in pairs)
            dictionary.Add(pair.Key, pair.Value);
    }

    /// <summary>
    /// Index of the first item that matches, -1 when none does.
    /// </summary>
    public static int FirstIndex<T>(this IReadOnlyList<T> list, Func<T, bool> predicate)
    {
        for (var i = 0; i < list.Count; i++)
            if (predicate(list[i]))
                return i;
        return -1;
    }
}
