/*
 * Holds per-member storage settings for fields and properties as plain settable values with no
 * logic of its own; Order is int.MaxValue unless set.
 */
using JetBrains.Annotations;

namespace Lib.NetExtension.Serialization;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
[MeansImplicitUse]
public class StoreAttribute : Attribute
{
    #region Properties
    public string Name { get; set; }
    public Type SerializerType { get; set; }
    public Type RestoreInstanceType { get; set; }
    public Type CollectionRestoreHandlerType { get; set; }
    public string CollectionRestoreHandlerItemKeyProperty { get; set; }
    public Type SerializedPropertyInfoProviderType { get; set; }
    public string EncryptionKey { get; set; }
    public bool OptimizeEqualValueRestore { get; set; }
    public int Order { get; set; } = int.MaxValue;
    #endregion
}
