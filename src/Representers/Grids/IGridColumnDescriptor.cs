/*
 * Describes one grid column built on a property: name, order, visibility and a nullable
 * ColumnWidth, so a column may have no width.
 */
using System.Reflection;
using Lib.NetExtension.Attributes;

namespace Lib.NetExtension.Representers.Grids
{
    public interface IGridColumnDescriptor
    {
        PropertyInfo PropertyInfo { get; }

        string Name { get; }

        int Order { get; }
        
        ColumnWidth? Width { get; }

        bool IsVisible { get; }
    }
}
