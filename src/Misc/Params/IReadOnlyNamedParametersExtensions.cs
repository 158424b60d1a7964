/*
 * Reads typed values from an IReadOnlyNamedParameters by key, and writes the whole set as one
 * "key=value;key=value" string. Every getter follows the same pattern: a missing key, a null value
 * or a value the converter rejects gives the default, or null in the OrNull forms. Numbers,
 * booleans and dates are converted with the invariant culture. Serialization formats values the
 * same way, so the text reads back the same regardless of the machine's culture.
 * NamedParameters.DeserializeFromString reverses the format through
 * ConvertTextFromSerializationFormat.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lib.NetExtension.Misc.Params;

public static class IReadOnlyNamedParametersExtensions
{
    /// <summary>
    /// The attribute tells nullable analysis that the result is non-null whenever a non-null
    /// default is passed. Unlike the numeric getters, Convert.ToString(object) formats with the
    /// current culture.
    /// </summary>
    [return: NotNullIfNotNull(nameof(defaultValue))]
    public static string? GetString(this IReadOnlyNamedParameters parameters, string key, string? defaultValue = null)
    {
        if (parameters.TryGetValue(key, out var res))
        {
            return res == null ? defaultValue : Convert.ToString(res);
        }

        return defaultValue;
    }

    public static double GetDouble(this IReadOnlyNamedParameters parameters, string key, double defaultValue = 0)
    {
        if (parameters.TryGetValue(key, out var res))
        {
            if (res == null)
                return defaultValue;
            // Any exception from Convert is swallowed. So "abc", or a value of a type that cannot
            // be converted, gives defaultValue, while a stored 3.5 or the string "3.5" gives 3.5.
            try
            {
                return Convert.ToDouble(res, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Uses the same rules as GetDouble, except that a missing, null or unreadable value gives
    /// null, so a caller can tell it apart from a stored zero.
    /// </summary>
    public static double? GetDoubleOrNull(this IReadOnlyNamedParameters parameters, string key)
    {
        if (parameters.TryGetValue(key, out var res))
        {
            if (res == null)
                return null;
            try
            {
                return Convert.ToDouble(res, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
            }
        }

        return null;
    }

    public static int GetInt(this IReadOnlyNamedParameters parameters, string key, int defaultValue = 0)
    {
        if (parameters.TryGetValue(key, out var res))
        {
            if (res == null)
                return defaultValue;
            try
            {
                // Convert.ToInt32 rounds a stored double to the nearest integer with ties to even,
                // so 2.5 gives 2. The string "2.5" fails to parse and gives defaultValue.
                return Convert.ToInt32(res, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
            }
        }

        return defaultValue;
    }

    public static uint GetUInt(this IReadOnlyNamedParameters parameters, string key, uint defaultValue = 0)
    {
        if (parameters.TryGetValue(key, out var res))
        {
            if (res == null)
                return defaultValue;
            try
            {
                // A negative value such as -1 or "-1" overflows uint, so it returns defaultValue.
                return Convert.ToUInt32(res, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
            }
        }

        return defaultValue;
    }

    public static bool GetBool(this IReadOnlyNamedParameters parameters, string key, bool defaultValue = false)
    {
        if (parameters.TryGetValue(key, out var res))
        {
            if (res == null)
                return defaultValue;
            try
            {
                // The text must be "true" or "false" in any case. The string "1" fails and returns
                // defaultValue, but a stored number converts as true when it is non-zero.
                return Convert.ToBoolean(res, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
            }
        }

        return defaultValue;
    }

    public static DateTime GetDateTime(this IReadOnlyNamedParameters parameters, string key, DateTime defaultValue)
    {
        if (parameters.TryGetValue(key, out var res))
        {
            if (res == null)
                return defaultValue;
            try
            {
                return Convert.ToDateTime(res, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
            }
        }

        return defaultValue;
    }

    public static DateTime? GetDateTimeOrNull(this IReadOnlyNamedParameters parameters, string key)
    {
        if (parameters.TryGetValue(key, out var res))
        {
            if (res == null)
                return null;

            try
            {
                return Convert.ToDateTime(res, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
            }
        }

        return null;
    }

    /// <summary>
    /// Enum.TryParse ignores case and also accepts numeric text, so "2" gives the value 2 even when
    /// no member has it.
    /// </summary>
    public static T GetEnum<T>(this IReadOnlyNamedParameters parameters, string key, T defaultValue) where T : struct, Enum
    {
        if (parameters.TryGetValue(key, out var res) && res != null)
        {
            if (Enum.TryParse<T>(res.ToString(), true, out var val))
            {
                return val;
            }
        }

        return defaultValue;
    }

    public static T? GetEnumOrNull<T>(this IReadOnlyNamedParameters parameters, string key) where T : struct, Enum
    {
        if (parameters.TryGetValue(key, out var res) && res != null)
        {
            if (Enum.TryParse<T>(res.ToString(), true, out var val))
            {
                return val;
            }
        }

        return null;
    }

    private static string? ConvertTextToSerializationFormat(string? text)
    {
        if (text == null)
            return text;

        // The two separators and the escape introducer '&' are escaped in one pass, so "a=b"
        // becomes "a&#61;b", a literal "&#61;" comes back as it was, and no written entity is
        // escaped again.
        return System.Text.RegularExpressions.Regex.Replace(text, "[&;=]", m => "&#" + (int)m.Value[0] + ";");
    }

    /// <summary>
    /// Undoes ConvertTextToSerializationFormat. "&amp;#38;" is replaced last, so "&amp;#38;#61;",
    /// which encodes a literal "&amp;#61;", does not turn into "=".
    /// </summary>
    internal static string? ConvertTextFromSerializationFormat(string? text)
    {
        if (text == null)
            return text;

        return text
            .Replace("&#61;", "=")
            .Replace("&#59;", ";")
            .Replace("&#38;", "&")
            ;
    }


    /// <summary>
    /// When skipNullParameters is false, a null value is written as "key=" with nothing after it.
    /// That pair reads back as an empty string, not null.
    /// </summary>
    public static string SerializeToString(this IReadOnlyNamedParameters parameters, bool skipNullParameters = false)
    {
        var dataToSend = string.Join(";", from x in parameters
            where x.Value != null || !skipNullParameters
            select ConvertTextToSerializationFormat(x.Key) + "=" + ConvertTextToSerializationFormat(x.Value switch
            {
                // IFormattable is tested first so that numbers and dates are written with the
                // invariant culture. IConvertible covers the remaining types such as strings and
                // booleans, and anything else uses its own ToString.
                IFormattable formattable => formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
                IConvertible cv => cv.ToString(System.Globalization.CultureInfo.InvariantCulture),
                _ => x.Value?.ToString()
            })
        );

        return dataToSend;
    }
}
