using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using System.Text;
using Lib.NetExtension.Attributes.Code;

namespace Lib.NetExtension.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Truncates a string to the specified length. If the string length is less than the specified length, the string is not truncated.
    /// </summary>
    /// <param name="value">The string to truncate.</param>
    /// <param name="length">The maximum length of the truncated string.</param>
    /// <returns>The truncated string, or the original string if its length is less than the specified length.</returns>
    [return: NotNullIfNotNull("value")]
    public static string Truncate(this string value, int length)
    {
        // A negative length throws from Substring when the string is not null.
        if (value == null || value.Length <= length)
            return value;
        return value.Substring(0, length);
    }

    /// <summary>
    /// Determines whether a string is null or empty.
    /// </summary>
    /// <param name="aStr">The string to evaluate.</param>
    /// <returns><see langword="true"/> if the string is null or empty; otherwise, <see langword="false"/>.</returns>
    [ContractAnnotation("aStr:null=>true")]
    public static bool IsNullOrEmpty([NotNullWhen(false), ValidatedNotNull] this string aStr)
    {
        return string.IsNullOrEmpty(aStr);
    }

    /// <summary>
    /// Returns a new string in which is replaced by <see langword="null"/> if <see cref="IsNullOrEmpty(string)"/> returns <see langword="true"/>.
    /// </summary>
    public static string EmptyToNull(this string inputString)
    {
        return inputString.IsNullOrEmpty() ? null : inputString;
    }

    /// <summary>
    /// Replaces all occurrences of chars in a string with a specified char.
    /// </summary>
    /// <param name="str">The string to modify.</param>
    /// <param name="chars">An array of chars to replace.</param>
    /// <param name="replaceWith">The char to replace with.</param>
    /// <returns>
    /// A new string where all occurrences of the specified char are replaced with the specified char.
    /// </returns>
    public static string ReplaceAll(this string str, char[] chars, char replaceWith)
    {
        // Replacements run one after another, so an earlier replacement can feed a later one.
        if (chars != null)
            foreach (var c in chars)
                str = str.Replace(c, replaceWith);
        return str;
    }

    public static string ReplaceAll(this string str, string[] strings, string replaceWith)
    {
        if (strings != null)
            foreach (var text in strings)
                str = str.Replace(text, replaceWith);
        return str;
    }

    public static bool Contains(this string str, string value, StringComparison comparisonType)
    {
        // A null string yields false rather than throwing.
        return str?.IndexOf(value, comparisonType) >= 0;
    }

    /// <summary>
    /// Checks the length first so Substring never reads past the end.
    /// </summary>
    public static bool StartsWith(this string str, string value, int startIndex, StringComparison comparisonType)
    {
        if (str.Length < startIndex + value.Length)
            return false;
        return str.Substring(startIndex, value.Length).Equals(value, comparisonType);
    }

    /// <summary>
    /// Splits a string into words by inserting a space before each uppercase letter, excluding the first character.
    /// </summary>
    /// <param name="name">The string to split into words.</param>
    /// <returns>A new string with spaces inserted between words.</returns>
    public static string InsertWhiteSpacesBetweenWords(this string name)
    {
        var sb = new StringBuilder();
        foreach (var c in name)
        {
            // No space is added after another uppercase letter, so "HTMLPage" stays "HTMLPage"
            // while "MyType" becomes "My Type".
            if (char.IsUpper(c) && sb.Length > 0 && !char.IsUpper(sb[^1]))
                sb.Append(' ');
            sb.Append(c);
        }

        return sb.ToString();
    }

    public static string RemoveDoubleWhiteSpaces(this string name)
    {
        var tmp = name;
        // Repeats until no double spaces remain: five spaces collapse to one.
        while (tmp.Contains("  "))
            tmp = tmp.Replace("  ", " ");
        return tmp;
    }

    public static string[] SplitByLines(this string value)
    {
        // Lines end at "\r\n" or "\n"; blank lines are dropped.
        return value.Split(["\r\n", "\n"], StringSplitOptions.RemoveEmptyEntries);
    }
}
