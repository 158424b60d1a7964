namespace Lib.NetExtension.Helpers;

internal static class TypeHelper
{
    /// <summary>
    /// Finds the type of that full name in any loaded assembly; null when none has it.
    /// </summary>
    public static Type GetTypeFromName(string fullName)
    {
        return Type.GetType(fullName)
               ?? AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType(fullName)).FirstOrDefault(x => x != null);
    }
}
