using System.Xml;
using JetBrains.Annotations;

namespace Lib.NetExtension.Serialization;

/// <summary>
/// The public face of the tree for a root object of type T.
/// </summary>
[PublicAPI]
public class XmlSerializationTree<T> : XmlSerializationTree
{
    public void Restore(T o, XmlNode parent) => RestoreInternal(o, parent);

    /// <summary>
    /// True when any value was written under parent.
    /// </summary>
    public bool Store(T o, XmlNode parent, XmlDocument doc) => StoreInternal(o, parent, doc) > 0;
}
