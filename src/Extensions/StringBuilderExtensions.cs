/*
 * Appends each string of a sequence as its own line, in the order the sequence yields them.
 */
using System.Collections.Generic;
using System.Text;

namespace Lib.NetExtension.Extensions;

public static class StringBuilderExtensions
{
    public static void AppendLines(this StringBuilder me, IEnumerable<string> lines)
    {
        foreach (var line in lines)
            me.AppendLine(line);
    }
}
