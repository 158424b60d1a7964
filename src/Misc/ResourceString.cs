/*
 * Reads a static string property of a resource type by name through reflection, looking it up on
 * the first Value access and caching the result until ClearCache resets the flag, so the next read
 * looks it up again.
 */
using System;
using System.Reflection;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc;

[PublicAPI]
public class ResourceString
{
    public Type ResourceType { get; }

    public string PropertyName { get; }

    private string? _cachedResult;

    /// <summary>
    /// Kept apart from the result so that a null returned by the property still counts as cached.
    /// </summary>
    private bool _cached;

    public ResourceString(Type resourceType, string propertyName)
    {
        ResourceType = ArgumentValidation.NotNull(resourceType, "resourceType");
        PropertyName = ArgumentValidation.NotNull(propertyName, "propertyName");
    }

    public void ClearCache()
    {
        _cached = false;
    }

    public string Value
    {
        get
        {
            if (!_cached)
            {
                // Only static properties, public or not, are searched; an instance property of
                // that name is not found and throws.
                PropertyInfo? propertyInfo = ResourceType.GetProperty(PropertyName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (propertyInfo == null)
                {
                    throw new InvalidOperationException("Property " + PropertyName + " not found");
                }

                if (propertyInfo.PropertyType != typeof(string))
                {
                    throw new InvalidOperationException("Property " + PropertyName + " is not of string type");
                }

                if (propertyInfo.GetGetMethod(nonPublic: true) == null)
                {
                    throw new InvalidOperationException("Property " + PropertyName + " cannot be used for getting value");
                }

                _cachedResult = (string?)propertyInfo.GetValue(null, null);
                _cached = true;
            }

            return _cachedResult!;
        }
    }
}
