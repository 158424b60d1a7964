/*
 * Returns a read-only collection of PropertyDisplayInfo entries.
 */
using System.Collections.Generic;

namespace Lib.NetExtension.Misc.MetaData
{
    public interface IPropertyDisplayInfoProvider
    {
        IReadOnlyCollection<PropertyDisplayInfo> GetProperties();
    }
}
