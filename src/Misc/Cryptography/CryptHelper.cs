using System.Security.Cryptography;
using System.Text;

namespace Lib.NetExtension.Misc.Cryptography;

/// <summary>
/// AES with a key derived from the key text by SHA-256. The random IV is kept before the cipher
/// text, and the whole is Base64, so it stays valid XML text.
/// </summary>
internal static class CryptHelper
{
    public static string EncryptByAes(string text, string key)
    {
        using var aes = CreateAes(key);
        var iv = RandomNumberGenerator.GetBytes(aes.BlockSize / 8);
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv);
        return Convert.ToBase64String([.. iv, .. cipher]);
    }

    public static string DecryptByAes(string text, string key)
    {
        using var aes = CreateAes(key);
        var bytes = Convert.FromBase64String(text);
        var ivLength = aes.BlockSize / 8;
        return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(ivLength), bytes.AsSpan(0, ivLength)));
    }

    private static Aes CreateAes(string key)
    {
        var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        return aes;
    }
}
