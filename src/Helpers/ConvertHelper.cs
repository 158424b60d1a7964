using System.ComponentModel;
using System.Globalization;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Helpers;

internal static class ConvertHelper
{
    /// <summary>
    /// A T comes back as it is; otherwise T's own converter is used where it accepts the value's
    /// type (strings, enum names), else Convert.ChangeType, so an int becomes a double.
    /// </summary>
    public static T ChangeType<T>(object value, CultureInfo culture)
    {
        if (value is T result)
            return result;

        var converter = TypeDescriptor.GetConverter(typeof(T));
        if (value != null && converter.CanConvertFrom(value.GetType()))
            return (T)converter.ConvertFrom(null, culture, value);

        return (T)Convert.ChangeType(value, typeof(T).SkipNullable(), culture);
    }
}
