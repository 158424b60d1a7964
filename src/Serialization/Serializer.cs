/*
 * Converts objects to and from XML in three ways. The first is a whole-object XmlSerializer round
 * trip through strings or files. The second is Restore/Store calls that set up an
 * XmlSerializationTree<object> with an optional property-info provider and type aliases, then pass
 * it an object and a node. The third is flat name/value collections written as typed child
 * elements. The file and document overloads load or build an XmlDocument and then call the
 * node-level overloads. Every call creates its own serializer objects, so no state carries over
 * between calls.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using JetBrains.Annotations;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Serialization;

#region Serializer
[PublicAPI]
public static class Serializer
{
    #region Static Methods
    #region Deserializers

    /// <summary>
    /// Builds a new XmlSerializer for T on every call and casts its result; the StringReader is
    /// disposed on return.
    /// </summary>
    public static T Deserialize<T>(string input) where T : class, new()
    {
        var xmlSerializer = new XmlSerializer(typeof(T));
        using var reader = new StringReader(input);
        return (T)xmlSerializer.Deserialize(reader);
    }

    public static object Deserialize(string input, Type objectType)
    {
        var xmlSerializer = new XmlSerializer(objectType);
        using var reader = new StringReader(input);
        return xmlSerializer.Deserialize(reader);
    }

    /// <summary>
    /// FileMode.Open throws if the file is missing; disposing the StreamReader also closes the
    /// FileStream.
    /// </summary>
    public static T DeserializeFromFile<T>(string fileName) where T : class, new()
    {
        var xmlSerializer = new XmlSerializer(typeof(T));
        using var streamReader = new StreamReader(new FileStream(fileName, FileMode.Open));
        return (T)xmlSerializer.Deserialize(streamReader);
    }
    #endregion

    #region Serializers

    /// <summary>
    /// The serializer is built from the runtime type, so a derived instance is written with its own
    /// members; a null argument fails at GetType. Writing to a StringWriter makes the declaration
    /// say utf-16.
    /// </summary>
    public static string Serialize(object objectToSerialize)
    {
        var xmlSerializer = new XmlSerializer(objectToSerialize.GetType());
        using var writer = new StringWriter();
        xmlSerializer.Serialize(writer, objectToSerialize);
        return writer.ToString();
    }

    /// <summary>
    /// StreamWriter creates or overwrites the file, but unlike the file-based Store it does not
    /// create the directory.
    /// </summary>
    public static void SerializeToFile(object objectToSerialize, string fileName)
    {
        var xmlSerializer = new XmlSerializer(objectToSerialize.GetType());
        using var writer = new StreamWriter(fileName);
        xmlSerializer.Serialize(writer, objectToSerialize);
    }
    #endregion

    #region Restore/Store
    public static void Restore(object o, XmlNode parent, 
        ISerializedPropertyInfoProvider propertyInfoProvider = null,
        IEnumerable<KeyValuePair<string, Type>> typeAliases = null)
    {
        var s = new XmlSerializationTree<object> {SerializedPropertyInfoProvider = propertyInfoProvider};

        if (typeAliases != null)
            foreach (var alias in typeAliases)
                s.AddTypeAlias(alias.Key, alias.Value);

        s.Restore(o, parent);
    }

    public static void Restore(object o, XmlDocument document, string rootElementName, 
        ISerializedPropertyInfoProvider propertyInfoProvider = null,
        IEnumerable<KeyValuePair<string, Type>> typeAliases = null)
    {
        // The indexer returns the first child element with that name; if there is none, the object
        // is left untouched and no error is raised.
        var node = document[rootElementName];
        if (node != null)
            Restore(o, node, propertyInfoProvider, typeAliases);
    }

    public static void Restore(object o, string fileName, string rootElementName, 
        ISerializedPropertyInfoProvider propertyInfoProvider = null,
        IEnumerable<KeyValuePair<string, Type>> typeAliases = null)
    {
        var doc = new XmlDocument();
        doc.Load(fileName);

        Restore(o, doc, rootElementName, propertyInfoProvider, typeAliases);
    }

    public static bool Store(object o, XmlNode parent, XmlDocument doc,             
        ISerializedPropertyInfoProvider propertyInfoProvider = null,
        IEnumerable<KeyValuePair<string, Type>> typeAliases = null)
    {
        var s = new XmlSerializationTree<object> {SerializedPropertyInfoProvider = propertyInfoProvider};

        if (typeAliases != null)
            foreach (var alias in typeAliases)
                s.AddTypeAlias(alias.Key, alias.Value);

        return s.Store(o, parent, doc);
    }

    public static XmlDocument Store(object o, string rootElementName, out bool elementsAdded,             
        ISerializedPropertyInfoProvider propertyInfoProvider = null,         
        IEnumerable<KeyValuePair<string, Type>> typeAliases = null)
    {
        // The utf-8 declaration is appended before the root so Save writes it first. VerifyName
        // throws XmlException for an invalid name, such as one containing a space.
        var doc = new XmlDocument();
        var declaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);

        doc.AppendChild(declaration);

        var root = doc.CreateElement(XmlConvert.VerifyName(rootElementName));

        doc.AppendChild(root);
        elementsAdded = Store(o, root, doc, propertyInfoProvider, typeAliases);

        return doc;
    }

    /// <summary>
    /// Same layout as above, but returns the root element; the result of Store is dropped and no
    /// type aliases are passed.
    /// </summary>
    public static XmlDocument Store(object o, string rootElementName, out XmlNode resultRootNode, 
        ISerializedPropertyInfoProvider propertyInfoProvider = null)
    {
        var doc = new XmlDocument();
        var declaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);

        doc.AppendChild(declaration);

        var root = doc.CreateElement(XmlConvert.VerifyName(rootElementName));

        doc.AppendChild(root);
        resultRootNode = root;
        Store(o, root, doc, propertyInfoProvider);

        return doc;
    }

    /// <summary>
    /// Drops the elementsAdded flag and forwards to the out-bool overload.
    /// </summary>
    public static XmlDocument Store(object o, string rootElementName, 
        ISerializedPropertyInfoProvider propertyInfoProvider = null,
        IEnumerable<KeyValuePair<string, Type>> typeAliases = null) =>
        Store(o, rootElementName, out _, propertyInfoProvider, typeAliases);

    public static void Store(object o, string fileName, string rootElementName, 
        ISerializedPropertyInfoProvider propertyInfoProvider = null,
        IEnumerable<KeyValuePair<string, Type>> typeAliases = null)
    {
        // The whole document is built first, so an invalid root name throws before any directory
        // is created.
        var doc = Store(o, rootElementName, propertyInfoProvider, typeAliases);
        // GetDirectoryName returns an empty string for a bare file name: nothing to create then.
        var path = Path.GetDirectoryName(fileName);
        if (!path.IsNullOrEmpty() && !Directory.Exists(path))
            Directory.CreateDirectory(path);
        doc.Save(fileName);
    }

    #region Support serializing/deserializing simple data collections
    #region SerializeNamedCollection(s)
    public static string SerializeNamedCollection(IEnumerable<KeyValuePair<string, object>> data)
    {
        // Each pair becomes a child of an element named root, with the key as the element name; a
        // key that is not a valid XML name throws.
        var result =
            new System.Xml.Linq.XElement("root",
                data.Select(keyValue =>
                {
                    var el = new System.Xml.Linq.XElement(keyValue.Key, keyValue.Value);

                    // A null value gives an empty element with no Type attribute, which reads back
                    // as an empty string, not null.
                    if (keyValue.Value != null)
                    {
                        var type = keyValue.Value.GetType();
                        // DeserializeNamedCollection passes this text to Type.GetType, which needs
                        // an assembly-qualified name outside the core library.
                        el.SetAttributeValue("Type", type.IsSystemType() ? type.ToString() : type.AssemblyQualifiedName);
                    }

                    return el;
                }));

        using var stringWriter = new StringWriter();
        result.Save(stringWriter);
        return stringWriter.ToString();
    }

    public static void DeserializeNamedCollection(string text, IDictionary<string, object> container)
    {
        // Null or empty text leaves the container unchanged.
        if (text.IsNullOrEmpty()) return;

        var xml = System.Xml.Linq.XElement.Parse(text);

        // Each entry is handled in its own try/catch, so one failed conversion skips only that
        // entry.
        foreach (var entry in xml.Elements())
            try
            {
                var value = entry.Value as object;
                var type = entry.Attribute("Type")?.Value;

                if (type != null)
                {
                    var valueType = Type.GetType(type);
                    var valueText = value.ToString();
                    // If the type name cannot be resolved, the entry is skipped rather than stored
                    // as a string.
                    if (valueType == null || valueText == null) continue;

                    // Enums are parsed by member name; other types use Convert.ChangeType with the
                    // invariant culture, so with Type System.Int32 the text 5 becomes the int 5.
                    value = valueType.IsEnum ? 
                        Enum.Parse(valueType, valueText) : 
                        Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
                }
                    
                // The indexer overwrites, so a repeated name keeps its last value; keys absent
                // from the text stay in the container.
                container[entry.Name.LocalName] = value;
            }
            catch { }
    }

    public static Dictionary<string, object> DeserializeNamedCollection(string text)
    {
        var result = new Dictionary<string, object>();
        DeserializeNamedCollection(text, result);
        return result;
    }
    #endregion
    #endregion
    #endregion
    #endregion
}
#endregion
