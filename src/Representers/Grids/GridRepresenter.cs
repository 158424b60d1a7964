/*
 * Builds the list of grid columns for type T from its published properties. A template is computed
 * once per T: properties named in HiddenColumns attributes on T are dropped, and the rest become
 * descriptors sorted by Order. Each constructor copies the template, a filtered subset of it, or a
 * caller's list into an array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using Lib.NetExtension.Attributes;
using Lib.NetExtension.Extensions;
using Lib.NetExtension.Misc;
using Lib.NetExtension.Misc.MetaData;
using static Lib.NetExtension.Misc.BaseTypeCast<Lib.NetExtension.Representers.Grids.IGridColumnDescriptor>;
using static Lib.NetExtension.Misc.MetaData.TypeDisplayData;

namespace Lib.NetExtension.Representers.Grids;

public class GridRepresenter<T>
{
    protected static IReadOnlyList<IGridColumnDescriptor> ColumnDescriptorsTemplate { get; } = GetColumnDescriptorsTemplate();

    private static IGridColumnDescriptor[] GetColumnDescriptorsTemplate()
    {
        // Names from all HiddenColumns attributes on T are merged, and a duplicate name is
        // harmless in the set.
        var hiddenProperties = new HashSet<string>(typeof(T).GetCustomAttributes<HiddenColumnsAttribute>().SelectMany(x => x.Properties));

        // Do widens each descriptor to IGridColumnDescriptor so the sequence is typed by the
        // interface; OrderBy keeps property order among equal Order values.
        return Get(typeof(T))
               .PublishedProperties
               .Where(x => !hiddenProperties.Contains(x.PropertyName))
               .Select(x => Do(new GridColumnDescriptor(x.PropertyInfo, x.DisplayParameters.Name, x.DisplayParameters.Order)))
               .OrderBy(x => x.Order)
               .ToArray();
    }

    public IReadOnlyList<IGridColumnDescriptor> ColumnDescriptors { get; }

    protected GridRepresenter(IEnumerable<IGridColumnDescriptor> descriptors)
    {
        ArgumentValidation.NotNull(descriptors, nameof(descriptors));

        // Each element goes through GetValueOrThrow before being copied into an array, so later
        // changes to the source don't reach this instance.
        ColumnDescriptors = descriptors.Select(x => x.GetValueOrThrow()).ToArray();
    }

    protected GridRepresenter(Func<IGridColumnDescriptor, bool> whereClause)
        : this(ColumnDescriptorsTemplate.Where(whereClause))
    {
    }

    [PublicAPI]
    public GridRepresenter()
        : this(ColumnDescriptorsTemplate)
    {
    }

    [PublicAPI]
    protected class GridColumnDescriptor : IGridColumnDescriptor
    {
        public PropertyInfo PropertyInfo { get; }

        public string Name { get; }

        public int Order { get; }

        public ColumnWidth? Width { get; }

        public bool IsVisible { get; }

        public GridColumnDescriptor(PropertyInfo propertyInfo, string name, int order)
        {
            ArgumentValidation.NotNull(propertyInfo, nameof(propertyInfo));

            PropertyInfo = propertyInfo;
            Name = name;
            Order = order;

            var isVisibleByDefaultAttribute = propertyInfo.GetCustomAttribute<VisibleByDefaultAttribute>();
            // Visible unless the property carries VisibleByDefaultAttribute with Value false.
            IsVisible = isVisibleByDefaultAttribute == null || isVisibleByDefaultAttribute.Value;

            var widthAttribute = ColumnWidthAttribute.TryGet(propertyInfo);
            // Without a ColumnWidth attribute, Width stays null.
            if (widthAttribute != null)
            {
                Width = widthAttribute.ColumnWidth;
            }
        }
    }
}
