namespace Lib.NetExtension.Helpers;

internal static class ObjectEqualityHelper
{
    /// <summary>
    /// True for two nulls or for values that are equal by Equals.
    /// </summary>
    public static bool IsSameValue(object x, object y) => Equals(x, y);
}
