/*
 * Data-free marker attribute for properties, fields, events, parameters and return values, with no
 * state or behavior.
 */
using System;

namespace Lib.NetExtension.Attributes.Code
{
    [AttributeUsage(AttributeTargets.Property
                   | AttributeTargets.Field
                   | AttributeTargets.Event
                   | AttributeTargets.Parameter
                   | AttributeTargets.ReturnValue)]
    public sealed class ValidatedNotNullAttribute : Attribute
    {
    }
}
