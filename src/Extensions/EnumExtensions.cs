/*
 * Reads attributes from enum members through reflection and turns them into display text.
 * Description, Display and DisplayName attributes are looked up once per member and kept in three
 * static dictionaries, each guarded by a lock on itself. A missing attribute is cached as null, so
 * later calls skip reflection either way. GetDescription and GetDisplayName build on these lookups
 * and fall back to the member's ToString. OverrideDescriptionAttribute writes into the same
 * description cache, so it changes what later description lookups return for that member, whether
 * or not it was read before.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Lib.NetExtension.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// Keys are "type full name:value text" strings, and values may be null when the member lacks
    /// the attribute; every access to these caches happens inside a lock on the dictionary itself.
    /// </summary>
    private static readonly Dictionary<string, DescriptionAttribute> _cachedDescriptions = new();
    private static readonly Dictionary<string, DisplayAttribute> _cachedDisplays = new();
    private static readonly Dictionary<string, DisplayNameAttribute> _cachedDisplayNames = new();

    public static TAttribute GetCustomAttribute<TAttribute>(this Enum enumElement) where TAttribute : Attribute
    {
        // For flag combinations or values with no named member, ToString gives no field name, so
        // GetField returns null and the result is null; this lookup is not cached.
        var fieldInfo = enumElement.GetType().GetField(enumElement.ToString());
        return fieldInfo?.GetCustomAttributes(false).OfType<TAttribute>().FirstOrDefault();
    }

    /// <summary>
    /// Returns the Description (an attribute defined in the System.ComponentModel namespace), or if not defined, returns enumValue.ToString()
    /// </summary>
    public static string GetDescription(this Enum enumElement)
    {
        var attribute = enumElement.GetDescriptionAttribute();
        return attribute != null ? attribute.Description : enumElement.ToString();
    }

    public static DescriptionAttribute GetDescriptionAttribute(this Enum enumElement)
    {
        var type = enumElement.GetType();
        lock (_cachedDescriptions)
        {
            // Example: member Red of enum N.Color gives the key "N.Color:Red", so equal names in
            // different enum types do not collide.
            var uniqueKeyName = $"{type.FullName}:{enumElement}";
            if (!_cachedDescriptions.TryGetValue(uniqueKeyName, out var descriptionAttribute))
            {
                var fieldInfo = type.GetField(enumElement.ToString());
                if (fieldInfo != null)
                    descriptionAttribute = fieldInfo.GetCustomAttributes(false).OfType<DescriptionAttribute>().FirstOrDefault();
                // Null is stored as well, so members without the attribute are not reflected on
                // again; the check and Add happen under one lock, so Add never meets a duplicate
                // key.
                _cachedDescriptions.Add(uniqueKeyName, descriptionAttribute);
            }

            return descriptionAttribute;
        }
    }

    public static void OverrideDescriptionAttribute(this Enum enumElement, string description)
    {
        var type = enumElement.GetType();
        var uniqueKeyName = $"{type.FullName}:{enumElement}";
        // Indexer assignment creates or replaces the entry, so later lookups return this attribute
        // instead of the reflected one for as long as the process runs.
        lock (_cachedDescriptions)
            _cachedDescriptions[uniqueKeyName] = new DescriptionAttribute(description);
    }

    public static DisplayAttribute GetDisplayAttribute(this Enum enumElement)
    {
        var type = enumElement.GetType();
        lock (_cachedDisplays)
        {
            var uniqueKeyName = $"{type.FullName}:{enumElement}";
            if (!_cachedDisplays.TryGetValue(uniqueKeyName, out var displayAttribute))
            {
                var fieldInfo = type.GetField(enumElement.ToString());
                displayAttribute = fieldInfo?.GetCustomAttributes(false).OfType<DisplayAttribute>().FirstOrDefault();
                _cachedDisplays.Add(uniqueKeyName, displayAttribute);
            }

            return displayAttribute;
        }
    }

    public static DisplayNameAttribute GetDisplayNameAttribute(this Enum enumElement)
    {
        var type = enumElement.GetType();
        lock (_cachedDisplayNames)
        {
            var uniqueKeyName = $"{type.FullName}:{enumElement}";
            if (!_cachedDisplayNames.TryGetValue(uniqueKeyName, out var displayAttribute))
            {
                var fieldInfo = type.GetField(enumElement.ToString());
                displayAttribute = fieldInfo?.GetCustomAttributes(false).OfType<DisplayNameAttribute>().FirstOrDefault();
                _cachedDisplayNames.Add(uniqueKeyName, displayAttribute);
            }

            return displayAttribute;
        }
    }

    private static string GetDisplayNameOrNull(this Enum enumElement)
    {
        // Display's name wins over DisplayName; the second lookup runs only when the first gives
        // null, either because there is no attribute or because it has no name.
        var displayAttribute = enumElement.GetDisplayAttribute();
        var display = displayAttribute?.GetName();
        if (display != null)
            return display;

        var displayNameAttribute = enumElement.GetDisplayNameAttribute();
        display = displayNameAttribute?.DisplayName;
        return display;
    }

    public static string GetDisplayName(this Enum enumElement)
    {
        // Falls back to ToString, which is the member name, or the number for a value with no
        // named member.
        return enumElement.GetDisplayNameOrNull() ?? enumElement.ToString();
    }

    public static TResult Switch<TEnum, TResult>(this TEnum enumElement, params KeyValuePair<TEnum, TResult>[] cases) where TEnum : Enum
    {
        // First throws InvalidOperationException when no case key equals the value; with duplicate
        // keys the earliest case wins.
        return cases.First(x => x.Key.Equals(enumElement)).Value;
    }
}
