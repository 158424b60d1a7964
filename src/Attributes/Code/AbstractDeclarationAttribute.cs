/*
 * Marker attribute with no data, allowed only on interfaces.
 */
using System;

namespace Lib.NetExtension.Attributes.Code
{
   [AttributeUsage(AttributeTargets.Interface)]
   public class AbstractDeclarationAttribute : Attribute
   { }
}
