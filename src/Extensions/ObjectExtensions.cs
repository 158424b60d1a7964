using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Lib.NetExtension.Attributes.Code;
using Lib.NetExtension.Properties;
using JetBrains.Annotations;

namespace Lib.NetExtension.Extensions;

/// <summary>
/// Методы-расширения для объектов.
/// </summary>
[PublicAPI]
public static class ObjectExtensions
{
    /// <summary>
    /// Возвращает значение объекта (<see cref="Nullable.Value"/>) или бросает ошибку, если значение <see langword="null"/>..
    /// </summary>
    /// <typeparam name="T">Тип данных Nullable-объекта.</typeparam>
    /// <param name="value">Nullable-объект.</param>
    /// <returns>Если объект не равен <see langword="null"/>, то возвращается <see cref="Nullable.Value"/>.</returns>
    /// <exception cref="InvalidOperationException">Объект <paramref name="value" /> равен <see langword="null" />.</exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ContractAnnotation("null=>halt")]
    public static T GetValueOrThrow<T>([ValidatedNotNull] this T? value)
        where T : struct
    {
        // Message comes from the library resources, so it is localized.
        if (!value.HasValue)
            throw new InvalidOperationException(Resources.ObjectExtensions_GetValueOrThrow_Value_cannot_be_null);
        return value.Value;
    }

    /// <summary>
    /// Возвращает значение объекта (<see cref="Nullable.Value"/>) или бросает ошибку, если значение <see langword="null"/>..
    /// </summary>
    /// <typeparam name="T">Тип данных Nullable-объекта.</typeparam>
    /// <param name="value">Nullable-объект.</param>
    /// <param name="errorMessage">Сообщение об ошибке.</param>
    /// <returns>Если объект не равен <see langword="null"/>, то возвращается <see cref="Nullable.Value"/>.</returns>
    /// <exception cref="InvalidOperationException">Объект <paramref name="value" /> равен <see langword="null" />.</exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ContractAnnotation("value:null=>halt")]
    public static T GetValueOrThrow<T>([ValidatedNotNull] this T? value, string errorMessage)
        where T : struct
    {
        if (!value.HasValue)
            throw new InvalidOperationException(errorMessage);
        return value.Value;
    }

    /// <summary>
    /// Возвращает значение объекта или бросает ошибку, если значение <see langword="null"/>..
    /// </summary>
    /// <typeparam name="T">Тип данных Nullable-объекта.</typeparam>
    /// <param name="value">Объект.</param>
    /// <returns>Если объект не равен <see langworf="null"/>, то возвращается <paramref name="value" />.</returns>
    /// <exception cref="ArgumentNullException">Объект <paramref name="value" /> равен <see langword="null" />.</exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ContractAnnotation("null=>halt")]
    public static T GetValueOrThrow<T>([ValidatedNotNull] [System.Diagnostics.CodeAnalysis.NotNull] this T value)
        where T : class
    {
        if (value == null)
            throw new ArgumentNullException(nameof(value), Resources.ObjectExtensions_GetValueOrThrow_Value_cannot_be_null);
        return value;
    }

    /// <summary>
    /// Возвращает значение объекта или бросает ошибку, если значение <see langword="null"/>..
    /// </summary>
    /// <typeparam name="T">Тип данных Nullable-объекта.</typeparam>
    /// <param name="value">Объект.</param>
    /// <param name="errorMessage">Сообщение об ошибке.</param>
    /// <returns>Если объект не равен <see langworf="null"/>, то возвращается <paramref name="value" />.</returns>
    /// <exception cref="InvalidOperationException">Объект <paramref name="value" /> равен <see langword="null" />.</exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ContractAnnotation("value:null=>halt")]
    public static T GetValueOrThrow<T>([ValidatedNotNull] [System.Diagnostics.CodeAnalysis.NotNull] this T value, string errorMessage)
        where T : class
    {
        if (value == null)
            throw new InvalidOperationException(errorMessage);
        return value;
    }

    /// <summary>
    /// Performs no runtime check; it only tells analyzers the value is non-null and returns it
    /// unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ContractAnnotation("null=>halt")]
    [AssertionMethod]
    public static T AssertNoNull<T>([AssertionCondition(AssertionConditionType.IS_NOT_NULL), ValidatedNotNull, System.Diagnostics.CodeAnalysis.NotNull] this T obj)
        where T : class
    {
        return obj;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ContractAnnotation("null=>halt")]
    [AssertionMethod]
    public static T AssertNoNull<T>([AssertionCondition(AssertionConditionType.IS_NOT_NULL), ValidatedNotNull, System.Diagnostics.CodeAnalysis.NotNull] this T? obj)
        where T : struct
    {
        // Unlike the class overloads, a null here throws InvalidOperationException from
        // Nullable.Value.
        return obj.Value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ContractAnnotation("null=>halt")]
    [AssertionMethod]
    public static object AssertNoNull([AssertionCondition(AssertionConditionType.IS_NOT_NULL), ValidatedNotNull, System.Diagnostics.CodeAnalysis.NotNull] this object obj)
    {
        return obj;
    }

    /// <summary>
    /// Copies only same-named public instance properties whose types match exactly and whose target
    /// is writable; values are assigned by reference, not deep-copied.
    /// </summary>
    public static void CopyPropertiesTo<T>(this T srcObject, T dstObject)
    {
        ArgumentValidation.NotNull(srcObject, nameof(srcObject));
        ArgumentValidation.NotNull(dstObject, nameof(dstObject));

        // Runtime types are used, so a derived source or target exposes its extra properties.
        var srcProperties =
            srcObject.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty)
                .ToArray();

        var dstProperties =
            dstObject.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty)
                .ToArray();

        foreach (var src in srcProperties)
        {
            var dst = dstProperties.FirstOrDefault(x => x.AssertNoNull().Name == src.Name);
            if (dst != null && dst.CanWrite && src.PropertyType == dst.PropertyType)
            {
                var value = src.GetValue(srcObject, null);
                dst.SetValue(dstObject, value, null);
            }
        }
    }

    /// <summary>
    /// Collections are shown as their count instead of ToString; indexed properties are passed
    /// over.
    /// </summary>
    public static string DebugFormatProperties(this object obj)
    {
        var list = new List<string>();

        var type = obj.GetType();
        foreach (var prop in type.GetProperties())
        {
            if (!prop.CanRead || prop.GetIndexParameters().Length > 0)
                continue;
            var o = prop.GetValue(obj);
            var val = o?.ToString() ?? "<null>";
            if (o is ICollection collection)
                val = $"Count={collection.Count}";

            list.Add(prop.Name + "=" + val);
        }

        return string.Join(", ", list);
    }
}
