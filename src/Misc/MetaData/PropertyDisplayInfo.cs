using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc.MetaData;

/// <summary>
/// Метаданные свойства
/// </summary>
[PublicAPI]
public class PropertyDisplayInfo
{
    private readonly IPropertyValueAccessor _propertyValueAccessor;

    /// <summary>
    /// Свойство
    /// </summary>
    internal PropertyInfo PropertyInfo => _propertyValueAccessor.SourcePropertyInfo;

    public Type PropertyType => PropertyInfo.PropertyType;
    public string PropertyName => PropertyInfo.Name;

    /// <summary>
    /// Видимые параметры объекта
    /// </summary>
    public IPropertyDisplayParameters DisplayParameters { get; }

    public PropertyDisplayInfo(PropertyInfo property, IPropertyDisplayParameters attribute,short categoryOrder)
    {
        _propertyValueAccessor= PropertyValueAccessor.Create(property);
        DisplayParameters = attribute;
        CategoryOrder = categoryOrder;
        // A setter that is not public still counts as writable to CanWrite, so the next check asks
        // for a public setter.
        IsReadonly = !PropertyInfo.CanWrite || !_propertyValueAccessor.IsSetAvailable;
        if (!IsReadonly && PropertyInfo.GetSetMethod() == null)
        {
            IsReadonly = true;
        }

        if (!IsReadonly)
        {
            // A ReadOnly(true) attribute can still mark a writable property as read-only.
            IsReadonly = PropertyInfo
                .GetCustomAttributes(typeof(ReadOnlyAttribute))
                .OfType<ReadOnlyAttribute>()
                .Any(x => x.IsReadOnly);
        }
    }

    public short CategoryOrder { get; }

    public bool IsReadonly { get; }

    public override string ToString()
        => string.Format(CultureInfo.CurrentCulture,
            "{0}: Name={1}, Category={2}, Order={3}, CategoryOrder={4}", PropertyInfo.Name, DisplayParameters.Name, DisplayParameters.CategoryName, DisplayParameters.Order, CategoryOrder
        );

    /// <summary>
    /// Упорядоченность: сначала по блокам, внутри блоков - по параметрам
    /// </summary>
    public int TotalOrder
    {
        get
        {
            var catOrder = CategoryOrder;
            var paramOrder = DisplayParameters.Order;

            // The category takes the high 16 bits and the parameter order, shifted to 0..65535, the
            // low bits, so the category always decides first. For example, category 1 with order 5
            // gives 65536 + 32773.
            return (catOrder << 16) + (paramOrder - short.MinValue);
        }
    }

    /// <summary>
    /// Извлечь значение свойства
    /// </summary>
    public object GetValue(object component)
        => _propertyValueAccessor.GetValue(component);
        

    /// <summary>
    /// Задать значение свойства
    /// </summary>
    public void SetValue(object component, object value)
        => _propertyValueAccessor.SetValue(component, value);

    /// <summary>
    /// When the attribute is absent the result is null, even though the return type is non-null.
    /// </summary>
    public Attribute GetCustomAttribute(Type attributeType)
        => PropertyInfo.GetCustomAttribute(attributeType)!;

    public T GetCustomAttribute<T>()
        where T : Attribute
        => PropertyInfo.GetCustomAttribute<T>()!;

    public IEnumerable<Attribute> GetCustomAttributes(bool inherit) => PropertyInfo.GetCustomAttributes(inherit).OfType<Attribute>();

    public IEnumerable<Attribute> GetCustomAttributes() => PropertyInfo.GetCustomAttributes().OfType<Attribute>();
}
