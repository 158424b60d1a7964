using System;

namespace Lib.NetExtension.Extensions;

public static class GuidExtensions
{
    /// <summary>
    /// 16 bytes encode to 24 Base64 chars ending in "=="; taking 22 drops only that padding. The
    /// two special symbols get distinct replacements, so distinct guids keep distinct strings.
    /// </summary>
    public static string ToBase64String(this Guid guid, bool replaceSpecialSymbols = true)
    {
        var tmp = Convert.ToBase64String(guid.ToByteArray())[..22];
        if (replaceSpecialSymbols)
            tmp = tmp.Replace('+', '-').Replace('/', '_');
        return tmp;
    }
}
