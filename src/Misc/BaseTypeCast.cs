using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc;

/// <summary>
/// Helpers that view a derived value as TBase without a runtime conversion.
/// </summary>
public static class BaseTypeCast<TBase>
{
    [ContractAnnotation("notnull => notnull")]
    public static TBase Do<T>(T instance)
        where T : TBase
    {
        return instance;
    }

    public static IEnumerable<TBase> Enumerate<T>(IEnumerable<T> enumerable)
        where T : TBase
    {
        // Cast keeps null elements, so the result has one element for each of the input.
        return enumerable.Cast<TBase>();
    }
}
