/*
 * Resource string whose resource type is the type argument T.
 */
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc;

[PublicAPI]
public class ResourceString<T> : ResourceString
{
    public ResourceString(string propertyName)
        : base(typeof(T), propertyName)
    {
    }
}
