/*
 * Builds serialization entries for the public instance properties of a type, lazily yielding one
 * entry for each property that passes the filters in the loop. Settings come from the property's
 * StoreAttribute when present and from defaults otherwise. The serializer type can also come from
 * an ObjectSerializerAttribute on the property type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.Annotations;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Serialization
{
  [PublicAPI]
  public class SerializedPropertyInfoProviderAllPublic : ISerializedPropertyInfoProvider
  {
    public IEnumerable<SerializedPropertyInfo> GetMembers(Type t)
    {
      foreach(var propertyInfo in t.GetProperties(BindingFlags.Instance | BindingFlags.Public))
      {
        // Пропускаем свойства с параметрами.
        if(propertyInfo.GetIndexParameters().Length > 0)
          continue;

        var attribute = propertyInfo.GetCustomAttribute<StoreAttribute>();
        // Without StoreAttribute, only read-write properties are kept; with it, a read-only or
        // write-only property is kept as well.
        if(!(propertyInfo.CanRead && propertyInfo.CanWrite) && attribute == null)
          continue;

        // StoreDisabledAttribute removes the property even when StoreAttribute is present.
        if(propertyInfo.GetCustomAttribute<StoreDisabledAttribute>() != null)
          continue;

        ISerializedPropertyInfoProvider? serializedPropertyInfoProvider = null;

        // A provider type named by the attribute is built through its parameterless constructor
        // and wins over the collection default that follows.
        if(attribute?.SerializedPropertyInfoProviderType is not null)
          serializedPropertyInfoProvider=(ISerializedPropertyInfoProvider?)Activator.CreateInstance(attribute.SerializedPropertyInfoProviderType);

        // Для многих типов данных нужно использовать писателя коллекций.
        if(serializedPropertyInfoProvider==null && IsUseDefaultSerializedPropertyInfoProviderType(propertyInfo.PropertyType.SkipNullable()))
          serializedPropertyInfoProvider=new SerializedPropertyInfoProviderDefault();

        // Without StoreAttribute, the entry has a null name, order int.MaxValue and no encryption
        // key; a serializer type from the attribute wins over the type-level one.
        var info = new SerializedPropertyInfo(memberInfo:propertyInfo,
          serializerType:attribute?.SerializerType ??
                         propertyInfo.PropertyType.SkipNullable().GetCustomAttribute<ObjectSerializerAttribute>()?.Type,
          collectionRestoreHandlerType:attribute?.CollectionRestoreHandlerType,
          collectionRestoreHandlerItemKeyProperty:attribute?.CollectionRestoreHandlerItemKeyProperty,
          name:attribute?.Name, order:attribute?.Order ?? int.MaxValue,
          serializedPropertyInfoProvider:serializedPropertyInfoProvider, typeFormat:StoreTypeFormat.FullName,
          restoreInstanceType:attribute?.RestoreInstanceType, encryptionKey:attribute?.EncryptionKey,
          optimizeEqualValueRestore:attribute?.OptimizeEqualValueRestore??false);
        yield return info;
      }

    }

    protected virtual bool IsUseDefaultSerializedPropertyInfoProviderType(Type type)
    {
      return type.IsTypeOrDerivedType<System.Collections.ICollection>() ||
             type.IsGenericInterface(typeof(IList<>), out _) || type.IsGenericInterface(typeof(ICollection<>), out _) ||
             type.IsGenericInterface(typeof(IReadOnlyList<>), out _) ||
             type.IsGenericInterface(typeof(IReadOnlyCollection<>), out _);
    }
  }
}
