/*
 * Holds a ColumnWidth for a class or property, and TryGet resolves a property's width in a fixed
 * order. It first uses the property's own attribute, then the property type's attribute when
 * PropertyType inference is declared, then the same-named property up the declaring type's base
 * chain, and finally the property type's attribute. It can return null.
 */
using System;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;

namespace Lib.NetExtension.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)] [MeansImplicitUse]
    public class ColumnWidthAttribute : Attribute
    {
        public ColumnWidthAttribute(double pixels)
        {
            ColumnWidth = new ColumnWidth(pixels, ColumnWidthUnit.Pixel);
        }

        public ColumnWidthAttribute(double value, ColumnWidthUnit type)
        {
            ColumnWidth = new ColumnWidth(value, type);
        }

        public ColumnWidth ColumnWidth { get; }

        public static ColumnWidthAttribute TryGet(PropertyInfo propertyInfo)
        {
            var columnWidth = propertyInfo.GetCustomAttribute<ColumnWidthAttribute>(true);
            if (columnWidth != null)
                return columnWidth;

            // With PropertyType inference the type's width is mandatory: a type without
            // ColumnWidthAttribute throws instead of searching further.
            var isPropertyTypeInferenceRequested = propertyInfo.GetCustomAttributes<ColumnWidthInferenceAttribute>()
                .Any(x => x.Mode == ColumnWidthInferenceMode.PropertyType);
            if (isPropertyTypeInferenceRequested)
            {
                columnWidth = propertyInfo.PropertyType.GetCustomAttribute<ColumnWidthAttribute>(true);
                if (columnWidth is null) throw new InvalidOperationException($@"Property {propertyInfo.Name} has declared column width inference from property type but there is no column width defined for type");
               
                return columnWidth;
            }

            // Example: D hides B's X and only B.X carries [ColumnWidth(80)]. TryGet(D.X) reaches
            // B, finds X by name, recurses, and the loop stops with 80.
            for (var baseType = propertyInfo.DeclaringType?.BaseType; columnWidth is null && baseType is not null; baseType = baseType.BaseType)
            {
                var sameBaseProperty = baseType.GetProperty(propertyInfo.Name);
                if (sameBaseProperty is not null)
                    columnWidth = TryGet(sameBaseProperty);
            }

            if (columnWidth != null)
                return columnWidth;

            // The last fallback may find nothing, and then the method returns null.
            columnWidth = propertyInfo.PropertyType.GetCustomAttribute<ColumnWidthAttribute>(true);
            return columnWidth;
        }
    }
}
