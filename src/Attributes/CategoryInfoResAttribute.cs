/*
 * A category attribute whose name comes from a ResourceString built from a resource type and a
 * property name, and Name reads that string's Value on each access. Setting NameProp rebuilds the
 * ResourceString against the same ResourceType, and Order can be set after construction.
 */
using System;
using JetBrains.Annotations;
using Lib.NetExtension.Misc;

namespace Lib.NetExtension.Attributes
{
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
   [PublicAPI]
   public class CategoryInfoResAttribute : Attribute, ICategoryInfoAttribute
   {
      private ResourceString _name;

      public CategoryInfoResAttribute(Type resourceType, string categoryProp, short order)
      {
         ResourceType = resourceType;
         _name = new ResourceString(resourceType, categoryProp);
         Order = order;
      }

      public string Name => _name.Value;

      public short Order { get; set; }
      public Type ResourceType { get; }

      public string NameProp
      {
         get => _name.PropertyName;
         set => _name = new ResourceString(ResourceType, value);
      }
   }
}
