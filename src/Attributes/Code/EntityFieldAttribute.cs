using System;
using JetBrains.Annotations;

namespace Lib.NetExtension.Attributes.Code
{
    /// <summary>
    /// This attribute means that the field is used by data storage (be it db or serialization)
    /// Can be used to suppress "The field is never used" warning   
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)] [MeansImplicitUse]
    public sealed class EntityFieldAttribute : Attribute
    {
    }
}
