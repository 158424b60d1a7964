/*
 * Computes and caches, for each type, a display name and the ordered list of its readable public
 * instance properties that carry display parameters. Get looks the type up in a static dictionary
 * under that dictionary's lock and builds the data on a miss inside the same lock, so each type is
 * built at most once and kept for the life of the process. The constructor collects category
 * attributes from the type and its base types and adds any category a property names. It renumbers
 * all categories 0..n-1 by order and then name, and finally sorts the properties by category
 * position and then by their own order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using Lib.NetExtension.Attributes;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Misc.MetaData
{
    public class TypeDisplayData
    {
        #region Public Property(ies)

        public Type Type { get; }

        public IReadOnlyCollection<PropertyDisplayInfo> PublishedProperties => _publishedProperties;

        public string DisplayName { get; }

        #endregion

        #region Public Static Method(s)

        public static TypeDisplayData Get(Type type)
        {
            lock (_reflectionDataCache)
            {
                if (!_reflectionDataCache.TryGetValue(type, out var result))
                {
                    result = new TypeDisplayData(type);
                    _reflectionDataCache.Add(type, result);
                }

                result.AssertNoNull();

                return result;
            }
        }

        #endregion

        #region Private Field(s)

        private readonly PropertyDisplayInfo[] _publishedProperties;

        private static readonly Dictionary<Type, TypeDisplayData> _reflectionDataCache = new();

        #endregion

        #region Private Constructor

        private TypeDisplayData(Type type)
        {
            Type = type.NotNull(nameof(type));

            // A DisplayNameAttribute takes precedence over the composed name.
            DisplayName = type.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName
#pragma warning disable RCS1128
                          ?? type.ComposeDisplayName(true, true);
#pragma warning restore RCS1128

            var typeCategoryList = new List<CategoryInfo>();
            // Walks from the type up through its base types, so categories declared on base
            // classes also count; a null category name becomes the empty string.
            for (var currentType = type; currentType != null; currentType = currentType.BaseType)
                typeCategoryList.AddRange(currentType
                                              .GetCustomAttributes(false)
                                              .OfType<ICategoryInfoAttribute>()
                                              .Select(x => new CategoryInfo(x.Name ?? string.Empty, x.Order)));
            // ToDictionary throws if two category attributes share a name, for example the same
            // category declared on both a type and its base.
            var existingTypeCategories = typeCategoryList.ToDictionary(unitCategoryAttribute => unitCategoryAttribute.Name);

            // The category itself is kept, so each property gets its order after the renumbering
            // below.
            var tmpPublishedPropertyList = new List<(PropertyInfo Property, IPropertyDisplayParameters Parameters, CategoryInfo Category)>();
            foreach (var pi in type
                              .AssertNoNull()
                              .GetProperties(BindingFlags.Public
                                             | BindingFlags.Instance))
            {
                if (!pi.CanRead) continue;

                // A property-level IPropertyDisplayParameters attribute wins. Failing that, a
                // DisplayAttribute with AutoGenerateField explicitly false excludes the property,
                // while one where it is left unset is converted into display parameters.
                var displayParameters = pi.FindCustomAttributeRecursively<IPropertyDisplayParameters>();
                if (displayParameters == null)
                {
                    var displayAttribute = pi.FindCustomAttributeRecursively<DisplayAttribute>();
                    if (displayAttribute != null && displayAttribute.GetAutoGenerateField() == false)
                        continue;

                    displayParameters = displayAttribute?.GetPropertyDisplayParameters();
                }

                // A property with neither attribute is not published.
                if (displayParameters == null) continue;

                var typeCategoryName = displayParameters.CategoryName;
                if (!existingTypeCategories.TryGetValue(typeCategoryName, out var existingTypeCategory))
                {
                    // A category first seen on a property gets order 0, so it sorts by name among
                    // the declared categories whose order is 0.
                    existingTypeCategory = new CategoryInfo(typeCategoryName, 0);
                    existingTypeCategories.Add(typeCategoryName, existingTypeCategory);
                }

                tmpPublishedPropertyList.Add((pi, displayParameters, existingTypeCategory));
            }

            var sortedTypeCategories = existingTypeCategories.Values.ToList();
            // Example: categories ("B",0), ("A",0) and ("C",-1) sort as C, A, B and are renumbered
            // 0, 1, 2.
            sortedTypeCategories.Sort((c1, c2) =>
                                      {
                                          var result = c1.Order.CompareTo(c2.Order);
                                          if (result == 0) result = string.Compare(c1.Name, c2.Name, StringComparison.Ordinal);
                                          return result;
                                      });
            for (var i = 0; i < sortedTypeCategories.Count; i++)
            {
                sortedTypeCategories[i].AssertNoNull();
                // Order is changed in place on the shared CategoryInfo objects, which the property
                // tuples still reference. Positions beyond short.MaxValue are clamped to it.
                sortedTypeCategories[i].Order = (short)Math.Min(i, short.MaxValue);
            }

            var tmpPublishedPropertyInfoList = tmpPublishedPropertyList.Select(x => new PropertyDisplayInfo(x.Property, x.Parameters, x.Category.Order)).ToList();

            // List.Sort is not stable, so properties that are equal in both category and property
            // order can end up in any relative order.
            tmpPublishedPropertyInfoList.Sort((i1, i2) =>
                                              {
                                                  var result = i1.CategoryOrder.CompareTo(i2.CategoryOrder);
                                                  if (result == 0) result = i1.DisplayParameters.Order.CompareTo(i2.DisplayParameters.Order);
                                                  return result;
                                              });
            _publishedProperties = tmpPublishedPropertyInfoList.ToArray();
        }

        #endregion

        #region Private Type(s)

        /// <summary>
        /// Implements the same interface as the category attributes; Order is settable so that the
        /// renumbering step can overwrite it.
        /// </summary>
        private sealed class CategoryInfo : ICategoryInfoAttribute
        {
            public CategoryInfo(string category, short order)
            {
                Name = category;
                Order = order;
            }

            public short Order { get; set; }

            public string Name { get; }
        }

        #endregion
    }
}
