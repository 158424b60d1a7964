/*
 * Attaches a category name and a short sort order to a class or interface. It can be applied more
 * than once, and it exposes both values through ICategoryInfoAttribute.
 */
using System;

namespace Lib.NetExtension.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public class CategoryInfoAttribute : Attribute, ICategoryInfoAttribute
    {
        public CategoryInfoAttribute(string category, short order)
        {
            Name = category;
            Order = order;
        }

        public string Name { get; }
        public short Order { get; }
    }
}
