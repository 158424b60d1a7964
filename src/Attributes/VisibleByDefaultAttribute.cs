/*
 * Flags a property's default visibility; the parameterless constructor leaves Value at its
 * initializer, true.
 */
using System;

namespace Lib.NetExtension.Attributes
{
   [AttributeUsage(AttributeTargets.Property)]
   public class VisibleByDefaultAttribute : Attribute
   {
      public bool Value { get; } = true;
      
      public VisibleByDefaultAttribute()
      {
      }

      public VisibleByDefaultAttribute(bool value)
      {
         Value = value;
      }
   }
}
