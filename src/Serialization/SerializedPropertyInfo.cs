using System;
using System.Reflection;
using System.Xml.Serialization;

namespace Lib.NetExtension.Serialization
{
  /// <summary>
  /// Информация, необходимая в процессе сериализации для определенного члена определенного класса.
  /// </summary>
  public class SerializedPropertyInfo
  {
    /// <summary>
    /// Объект, описывающий соответствующий член класса.
    /// </summary>
    public MemberInfo? MemberInfo { get; }

    /// <summary>
    /// Тип сериализатора для данного свойства.
    /// </summary>
    public Type? SerializerType { get; }

    /// <summary>
    /// Both providers shown always set FullName.
    /// </summary>
    public StoreTypeFormat TypeFormat { get; }

    /// <summary>
    /// Задает класс для получения экземпляров объектов в случае
    /// восстановления значений интерфейсных свойств.
    /// </summary>
    public Type? RestoreInstanceType { get; }

    public Type? CollectionRestoreHandlerType { get; }

    public string? CollectionRestoreHandlerItemKeyProperty { get; }

    /// <summary>
    /// Порядок обработки.
    /// </summary>
    public int Order { get; }

    /// <summary>
    /// Имя, под которым будет сохранено значение свойства.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Провайдер для сериализации и десериализации данного свойства класса.
    /// </summary>
    public ISerializedPropertyInfoProvider? SerializedPropertyInfoProvider { get; }

    public string? EncryptionKey { get; }

    public bool OptimizeEqualValueRestore { get; }

    /// <summary>
    /// Name may be passed as null even though the property is declared non-nullable; the providers
    /// pass the StoreAttribute name, which can be absent.
    /// </summary>
    public SerializedPropertyInfo(MemberInfo? memberInfo, Type? serializerType, Type? collectionRestoreHandlerType,
      string? collectionRestoreHandlerItemKeyProperty, string? name,
      int order, ISerializedPropertyInfoProvider? serializedPropertyInfoProvider,
      StoreTypeFormat typeFormat, Type? restoreInstanceType, string? encryptionKey,
      bool optimizeEqualValueRestore)
    {
      MemberInfo = memberInfo;
      SerializerType = serializerType;
      CollectionRestoreHandlerItemKeyProperty = collectionRestoreHandlerItemKeyProperty;
      Name = name;
      Order = order;
      CollectionRestoreHandlerType = collectionRestoreHandlerType;
      SerializedPropertyInfoProvider = serializedPropertyInfoProvider;
      RestoreInstanceType = restoreInstanceType;
      EncryptionKey = encryptionKey;
      OptimizeEqualValueRestore = optimizeEqualValueRestore;
      TypeFormat = typeFormat;
    }

    /// <summary>
    /// Throws NullReferenceException when MemberInfo is null.
    /// </summary>
    public override string ToString() => MemberInfo.ToString();
  }
}
