/*
 * Put on a property to choose how ColumnWidthAttribute.TryGet infers its width.
 */
using System;
using JetBrains.Annotations;

namespace Lib.NetExtension.Attributes
{
   [AttributeUsage(AttributeTargets.Property)] [MeansImplicitUse]
   public class ColumnWidthInferenceAttribute : Attribute
   {
      public ColumnWidthInferenceMode Mode { get; }

      public ColumnWidthInferenceAttribute(ColumnWidthInferenceMode mode)
      {
         Mode = mode;
      }
   }
}
