/*
 * Finds an attribute of type T on a property, first on the property itself with inherited
 * attributes included, then on same-named properties of each interface of the reflected type,
 * returning the first match or null.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Lib.NetExtension.Extensions;

public static class PropertyInfoExtensions
{
    public static T FindCustomAttributeRecursively<T>(this PropertyInfo memberInfo) where T : class
    {
        var attributeValue = memberInfo.GetCustomAttributes(true).OfType<T>().FirstOrDefault();
        if (attributeValue != null)
            return attributeValue;

        if (memberInfo.ReflectedType != null)
        {
            foreach (var interfaceType in memberInfo.ReflectedType.GetInterfaces())
            {
                // Matching is by property name alone, so an interface property with the same name
                // but a different type still counts.
                var propertyInfo = interfaceType.GetProperty(memberInfo.Name);
                if (propertyInfo != null)
                {
                    attributeValue = propertyInfo.GetCustomAttributes(true).OfType<T>().FirstOrDefault();
                    if (attributeValue != null)
                        return attributeValue;
                }
            }
        }

        return default;
    }
}
