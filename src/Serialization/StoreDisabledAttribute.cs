/*
 * Data-free marker for properties, fields or classes.
 */
namespace Lib.NetExtension.Serialization;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
public class StoreDisabledAttribute : Attribute;
