/*
 * Repeatable assembly-level attribute naming a type; its constructor only checks that type with
 * ArgumentValidation.NotNull.
 */
using System;

namespace Lib.NetExtension.Attributes.Code
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class AssemblyForceReferenceAttribute : Attribute
    {
        public AssemblyForceReferenceAttribute(Type forcedType)
        {
            ArgumentValidation.NotNull(forcedType, nameof(forcedType));
        }
    }
}
