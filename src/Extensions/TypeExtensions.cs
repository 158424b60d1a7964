using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;

namespace Lib.NetExtension.Extensions;

[PublicAPI]
public static class TypeExtensions
{
    /// <summary>
    /// The assembly that defines object; IsSystemType is true only for types declared there.
    /// </summary>
    private static readonly Assembly _systemAssembly = typeof (object).Assembly;

    /// <summary>
    /// Checks specified generic types in IEnumerable types and returns it if found
    /// </summary>
    /// <param name="type">Checking <see cref="Type"/></param>
    /// <param name="destType">Interface which is tested for matching </param>
    /// <param name="genericType1">Result of the test. May be set to <see langword="null"/></param>
    /// <returns><see langword="true"/> if <paramref name="type"/> is of <paramref name="destType"/> or <see langword="false"/> otherwise</returns>
    /// <example>IsGenericInterface(typeof(List&lt;string&gt;), typeof(IEnumerable&lt;&gt;), out var itemType)</example>
    public static bool IsGenericInterface(this Type type, Type destType, out Type genericType1)
    {
        // The interfaces implemented by type are searched, and type itself when it is an interface.
        var matchingInterface = type.GetInterfaces().Prepend(type).FirstOrDefault(i => i.AssertNoNull().IsInterface && i.IsGenericType && i.GetGenericTypeDefinition() == destType);
        if (matchingInterface != null && matchingInterface.GenericTypeArguments.Length > 0)
        {
            genericType1 = matchingInterface.GenericTypeArguments[0];
            return true;
        }
        genericType1 = null;
        return false;
    }

    /// <summary>
    /// Checks specified generic types in IEnumerable types and returns it if found
    /// </summary>
    public static bool IsGenericInterface(this Type type, Type destType, out Type genericType1, out Type genericType2)
    {
        // Returns the first matching interface even if it has fewer than two type arguments,
        // giving false. Type itself counts when it is an interface.
        var matchingInterface = type.GetInterfaces().Prepend(type).FirstOrDefault(i => i.AssertNoNull().IsInterface && i.IsGenericType && i.GetGenericTypeDefinition() == destType);
        if (matchingInterface != null && matchingInterface.GenericTypeArguments.Length > 1)
        {
            genericType1 = matchingInterface.GenericTypeArguments[0];
            genericType2 = matchingInterface.GenericTypeArguments[1];
            return true;
        }
        genericType1 = null;
        genericType2 = null;
        return false;
    }

    public static bool IsSystemType(this Type type)
    {
        return type.Assembly == _systemAssembly;
    }

    /// <summary>
    /// char counts as integral; decimal does not appear here and is treated as floating point
    /// below.
    /// </summary>
    public static bool IsIntegralType(this Type type, bool allowNullableTypes = false)
    {
        if (type == typeof (sbyte) ||
            type == typeof (byte) ||
            type == typeof (char) ||
            type == typeof (short) ||
            type == typeof (ushort) ||
            type == typeof (int) ||
            type == typeof (uint) ||
            type == typeof (long) ||
            type == typeof (ulong))
        {
            return true;
        }

        if (allowNullableTypes)
        {
            var underlyingType = Nullable.GetUnderlyingType(type);
            // The recursive call passes no flag, so only one level of Nullable is unwrapped.
            return underlyingType != null && underlyingType.IsIntegralType();
        }

        return false;
    }

    public static bool IsFloatingPointType(this Type type, bool allowNullableTypes = false)
    {
        if (type == typeof (float) || type == typeof (double) || type == typeof (decimal))
        {
            return true;
        }

        if (allowNullableTypes)
        {
            var underlyingType = Nullable.GetUnderlyingType(type);
            return underlyingType != null && underlyingType.IsFloatingPointType();
        }

        return false;
    }

    /// <summary>
    /// Returns <see langword="true"/> if the specified <paramref name="type"/> represents nullable type or <see langword="false"/> otherwise
    /// </summary>
    public static bool IsNullableType(this Type type)
    {
        return Nullable.GetUnderlyingType(type) != null;
    }

    public static Type SkipNullable(this Type type)
    {
        return Nullable.GetUnderlyingType(type) ?? type;
    }

    public static bool IsTypeOrDerivedType(this Type type, Type baseType)
    {
        // For interface bases assignability is used; for class bases only identity or true
        // subclassing counts.
        return type == baseType || type.IsSubclassOf(baseType) || (baseType.IsInterface && baseType.IsAssignableFrom(type));
    }

    public static bool IsTypeOrDerivedType<T>(this Type type)
    {
        return IsTypeOrDerivedType(type, typeof(T));
    }

    public static bool IsSubclassOf<T>(this Type type)
    {
        return type.IsSubclassOf(typeof (T));
    }

    /// <summary>
    /// Composes human readable type name by checking attributes applied to <paramref name="type"/> or inserting white spaces between words in type <see cref="MemberInfo.Name"/> (depends on provided parameters).
    /// </summary>
    /// <param name="type">Type for which display name is created.</param>
    /// <param name="useAttributes">Actually it means supporting of <see cref="DescriptionAttribute"/>, <see cref="DisplayNameAttribute"/> and <see cref="DisplayAttribute"/> attributes but not their inheritors.</param>
    /// <param name="formatTypeName">If it's true, then use <see cref="StringExtensions.InsertWhiteSpacesBetweenWords"/> to format type name.</param>
    /// <returns>String of composed name.</returns>
    /// <remarks>
    /// https://learn.microsoft.com/en-us/dotnet/api/system.componentmodel.dataannotations.displayattribute<br/>
    /// https://learn.microsoft.com/en-us/dotnet/api/system.componentmodel.dataannotations.displaynameattribute<br/>
    /// https://learn.microsoft.com/en-us/dotnet/api/system.componentmodel.descriptionattribute
    /// </remarks>
    public static string ComposeDisplayName(this Type type, bool useAttributes = true, bool formatTypeName = true)
    {
        string displayName = null;

        // Priority is Description, then DisplayName, then Display; an attribute with empty text
        // stops the search and falls to the type name.
        if (useAttributes)
        {
            var descriptionAttribute = type.GetCustomAttribute<DescriptionAttribute>();
            if (descriptionAttribute != null)
            {
                displayName = descriptionAttribute.Description;
            }
            else
            {
                var displayNameAttribute = type.GetCustomAttribute<DisplayNameAttribute>();
                if (displayNameAttribute != null)
                {
                    displayName = displayNameAttribute.DisplayName;
                }
                else
                {
                    var displayAttribute = type.GetCustomAttribute<DisplayAttribute>();
                    if (displayAttribute != null)
                        displayName = displayAttribute.GetName();
                }
            }
        }

        // Non-short-circuit & is harmless here because both operands have no side effects.
        if (displayName.IsNullOrEmpty() & formatTypeName)
            displayName = type.Name.InsertWhiteSpacesBetweenWords();
        // Keeps the result non-empty when formatting is off.
        if (displayName.IsNullOrEmpty())
            displayName = type.Name;

        return displayName;
    }
}
