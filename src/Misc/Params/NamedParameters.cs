/*
 * A string-keyed dictionary of nullable values, plus a parser for the text that SerializeToString
 * writes. After parsing, every value is a string, to be read through the typed getters.
 */
using JetBrains.Annotations;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Misc.Params;

/// <summary>
/// Parameters with names
/// </summary>
/// <remarks>
/// Record typed as dictionary
/// </remarks>
[Serializable]
[PublicAPI]
public class NamedParameters : Dictionary<string, object?>, INamedParameters
{
    public NamedParameters()
    {
    }

    public NamedParameters(int capacity)
        : base(capacity)
    {
    }

    public NamedParameters(IDictionary<string, object?> dictionary)
        : base(dictionary)
    {
    }

    public NamedParameters(IDictionary<string, object?> dictionary, IEqualityComparer<string>? comparer)
        : base(dictionary, comparer)
    {
    }

    /// <summary>
    /// Uses the indexer rather than Add, so a repeated key keeps its last value instead of
    /// throwing.
    /// </summary>
    public NamedParameters(IEnumerable<KeyValuePair<string, object?>> parameters)
    {
        foreach (var item in parameters)
            this[item.Key] = item.Value;
    }

    public static NamedParameters DeserializeFromString(string text)
    {
        // Pairs are split at every ';' that does not end an escaped "&#61;", "&#59;" or "&#38;".
        var all = System.Text.RegularExpressions.Regex.Split(text, "(?<!&#61|&#59|&#38);");
        var ret = new NamedParameters();
        foreach (var t in all)
        {
            // Escaping leaves one raw '=' per pair. A segment without one, such as the empty piece
            // after a trailing ';', is skipped.
            var pair = t.Split(new[] { '=' });
            if (pair.Length >= 2)
            {
                var key = IReadOnlyNamedParametersExtensions.ConvertTextFromSerializationFormat(pair[0]);
                string? value = IReadOnlyNamedParametersExtensions.ConvertTextFromSerializationFormat(pair[1]);
                // Empty keys are dropped, and Add throws if the same key appears twice in the
                // text.
                if (!key.IsNullOrEmpty())
                    ret.Add(key!, value);
            }
        }

        return ret;
    }
}
