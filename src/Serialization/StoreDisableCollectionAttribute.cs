/*
 * Data-free attribute that can be applied only to classes and structs.
 */
namespace Lib.NetExtension.Serialization;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class StoreDisableCollectionAttribute : Attribute;
