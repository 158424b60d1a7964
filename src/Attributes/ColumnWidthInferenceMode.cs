/*
 * Inference modes read by ColumnWidthAttribute.TryGet; one member, PropertyType.
 */
namespace Lib.NetExtension.Attributes
{
    public enum ColumnWidthInferenceMode
    {
        PropertyType,
    }
}
