/*
 * Data-free marker attribute for classes, structs, enums and interfaces.
 */
using System;

namespace Lib.NetExtension.Attributes.Code
{
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface)]
   public sealed class ExportedTypeAttribute : Attribute
   {
   }
}
