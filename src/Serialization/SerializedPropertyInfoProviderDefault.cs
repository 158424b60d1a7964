/*
 * Builds serialization entries for the fields and properties of a type that carry StoreAttribute,
 * either directly or by name through a StorePropertiesAttribute on their class. GetMembers scans
 * the type's own members first, then climbs the base classes marked with ImplicitStoreAttribute to
 * add their private members. CreateSerializationMember returns one entry for each stored member,
 * or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Serialization;

public class SerializedPropertyInfoProviderDefault : ISerializedPropertyInfoProvider
{
  /// <summary>
  /// Listed names get a default StoreAttribute. Matching uses the exact member name with
  /// case-sensitive comparison, and a null set means no implicit attributes.
  /// </summary>
  internal static IReadOnlyList<Attribute>? GetImplicitStoreAttributes(MemberInfo memberInfo, HashSet<string>? implicitPropertyNames)
  {
    if(implicitPropertyNames != null && implicitPropertyNames.Contains(memberInfo.Name))
      return new[] {new StoreAttribute()};

    return null;
  }

  protected virtual SerializedPropertyInfo? CreateSerializationMember(MemberInfo x,
    IReadOnlyList<Attribute>? customAttributes)
  {
    // An attribute on the member itself wins over an implicit one; the member is stored only when
    // it has some StoreAttribute and no StoreDisabledAttribute.
    var storeAttribute = x.GetCustomAttribute<StoreAttribute>();
    if(storeAttribute == null && customAttributes != null)
      storeAttribute=customAttributes.OfType<StoreAttribute>().FirstOrDefault();

    var disabled = x.GetCustomAttribute<StoreDisabledAttribute>();
    if(disabled == null && customAttributes != null)
      disabled=customAttributes.OfType<StoreDisabledAttribute>().FirstOrDefault();

    if(storeAttribute != null && disabled == null)
    {
      ISerializedPropertyInfoProvider? serializedPropertyInfoProvider = null;
      if(storeAttribute.SerializedPropertyInfoProviderType is not null)
        serializedPropertyInfoProvider=(ISerializedPropertyInfoProvider?)Activator.CreateInstance(storeAttribute.SerializedPropertyInfoProviderType);

      // When the attribute names no serializer type, it falls back to an ObjectSerializerAttribute
      // on the field or property type.
      var serializerType = storeAttribute.SerializerType;
      if(serializerType == null)
      {
        switch(x)
        {
          case PropertyInfo propertyInfo:
            serializerType=propertyInfo.PropertyType.SkipNullable().GetCustomAttribute<ObjectSerializerAttribute>()?.Type;
            break;
          case FieldInfo fieldInfo:
            serializerType=fieldInfo.FieldType.SkipNullable().GetCustomAttribute<ObjectSerializerAttribute>()?.Type;
            break;
        }
      }
      return new SerializedPropertyInfo(x, serializerType,
        storeAttribute.CollectionRestoreHandlerType,
        storeAttribute.CollectionRestoreHandlerItemKeyProperty,
        name:storeAttribute.Name, order:storeAttribute.Order,
        serializedPropertyInfoProvider:serializedPropertyInfoProvider, typeFormat:StoreTypeFormat.FullName,
        restoreInstanceType:storeAttribute.RestoreInstanceType, encryptionKey:storeAttribute.EncryptionKey,
        optimizeEqualValueRestore:storeAttribute.OptimizeEqualValueRestore);
    }
    return null;
  }

  public IEnumerable<SerializedPropertyInfo> GetMembers(Type t)
  {
    var storedPropertyNames = t.GetCustomAttribute<StorePropertiesAttribute>()?.Properties.ToHashSet();
    var result = t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
      .Where(x => x is FieldInfo or PropertyInfo)
      .Select(y => CreateSerializationMember(y, GetImplicitStoreAttributes(y, storedPropertyNames)))
      .Where(x => x != null)
      .ToList();
    
    // The climb stops at the first base that lacks ImplicitStoreAttribute, so private members of
    // the ancestors above it are left out even if those ancestors are marked.
    while(t.BaseType != null && t.BaseType.GetCustomAttribute<ImplicitStoreAttribute>() != null)
    {
      var storedPropertyNamesOfBase = t.BaseType.GetCustomAttribute<StorePropertiesAttribute>()?.Properties.ToHashSet();
      // Without Public, the flags return the base's own private members, which the scan of the
      // derived type cannot reach.
      foreach(var member in t.BaseType.GetMembers(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(x => x is FieldInfo or PropertyInfo))
      {
        // non-private members of the base are already found on the derived type
        if(member is FieldInfo {IsPrivate:false})
          continue;
        
        // Only the getter decides here; a property with no getter is not skipped.
        if(member is PropertyInfo {GetMethod:not null} p  && !p.GetMethod.IsPrivate)
          continue;
        
        var restoreInfo = CreateSerializationMember(member, GetImplicitStoreAttributes(member, storedPropertyNamesOfBase));

        if(restoreInfo != null)
          result.Add(restoreInfo);
      }

      // The next pass tests the grandparent and reads its own StorePropertiesAttribute names.
      t = t.BaseType;
    }

    return result;
  }
}
