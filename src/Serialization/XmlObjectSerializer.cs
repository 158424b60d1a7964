/*
 * Base for typed XML serializers: subclasses implement OnRestore and OnStore, which both the typed
 * methods and the explicit IObjectSerializer members call. The object-typed Store casts to T and
 * wraps the resulting node in ObjectSerializerData.
 */
using System.Xml;
using JetBrains.Annotations;

namespace Lib.NetExtension.Serialization;

[PublicAPI]
public abstract class XmlObjectSerializer<T> : IObjectSerializer
{
    #region IObjectSerializer Members

    protected XmlObjectSerializer() { }

    protected abstract T OnRestore(XmlNode text);
    protected abstract XmlNode OnStore(T value);

#region Restore/Store for IObjectSerializer
    public T Restore(XmlNode xmlNode)
    {
        return OnRestore(xmlNode);
    }

    object IObjectSerializer.Restore(ObjectSerializerData data)
    {
        return OnRestore(data.XmlNode);
    }

    public XmlNode Store(T value)
    {
        return OnStore(value);
    }

    ObjectSerializerData IObjectSerializer.Store(object value)
    {
        return new ObjectSerializerData(OnStore((T) value));
    }
#endregion
#endregion
}
