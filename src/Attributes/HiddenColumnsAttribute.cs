/*
 * Lists property names on a class. A single name goes into a new one-element array, while several
 * names are stored as the passed params array itself.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Lib.NetExtension.Attributes
{
   [AttributeUsage(AttributeTargets.Class)]
   [PublicAPI]
   public class HiddenColumnsAttribute : Attribute
   {
      public IReadOnlyList<string> Properties { get; }

      public HiddenColumnsAttribute(string masterProperty)
      {
         Properties = new[] { masterProperty };
      }

      public HiddenColumnsAttribute(params string[] properties)
      {
         Properties = properties;
      }
   }
}
