/*
 * Width units; Auto is zero, so it is the default value.
 */
namespace Lib.NetExtension.Attributes
{
    public enum ColumnWidthUnit
    {
        Auto,Pixel, Star,
    }
}
