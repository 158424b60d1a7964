/*
 * Data-free marker; MeansImplicitUse stops analyzers from reporting the marked members as unused.
 */
namespace Lib.NetExtension.Serialization;

using JetBrains.Annotations;

[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
[MeansImplicitUse]
public sealed class UsedBySerializerAttribute : Attribute;
