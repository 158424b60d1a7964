/*
 * Converts object graphs to and from an XML node tree by reflection. StoreInternal walks the
 * members given by a SerializedPropertyInfoProvider in Order. It writes each non-null value as a
 * child element through a chain of strategies: object serializer or primitive text, raw XML,
 * collection items, or a recursive call. RestoreInternal reads the same shape back, filling
 * dictionaries, lists and arrays through writable adapters and assigning members by element name.
 * Both directions share the type-name alias tables, the "Item" element name and the Type
 * attribute, so a format change on one side must be mirrored on the other. The
 * SerializedPropertyInfoProvider property is swapped per member during a walk, so two walks
 * running at once on one instance would see each other's provider.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Xml;
using JetBrains.Annotations;
using Lib.NetExtension.Extensions;
using Lib.NetExtension.Helpers;
using Lib.NetExtension.Misc;
using Lib.NetExtension.Misc.Cryptography;


namespace Lib.NetExtension.Serialization;


/// <summary>
/// Holds the alias tables and the provider setting used by both directions; derived classes drive a
/// walk through the protected StoreInternal and RestoreInternal, passing the node that stands for
/// the object.
/// </summary>
[PublicAPI]
public class XmlSerializationTree
{
    // Private implementations

    #region Collection items adapter

    private interface IWritableCollectionAdapter
    {
        /// <summary>
        /// Item type handed to RestoreObjectAsKnownTypeValue when an Item element has no Type
        /// attribute, and the type a Type attribute is resolved against.
        /// </summary>
        Type ElementType { get; }

        /// <summary>
        /// Called once before any Add, so restored items replace the existing contents instead of
        /// extending them.
        /// </summary>
        void Clear();

        void Add(object o);
    }

    #region Implementations

    /// <summary>
    /// Used for IList instances that can grow; items are appended in document order.
    /// </summary>
    private sealed class ListAdapter : IWritableCollectionAdapter
    {
        private readonly IList _list;

        public Type ElementType { get; }

        public void Clear() => _list.Clear();

        public void Add(object o) => _list.Add(o);

        public ListAdapter(IList list, Type itemType)
        {
            _list = list;
            ElementType = itemType;
        }
    }

    /// <summary>
    /// Used for fixed-size IList instances such as arrays. The length cannot change, so items are
    /// written over existing slots starting at index 0; for an array, an Item past its length makes
    /// the indexer throw.
    /// </summary>
    private sealed class ArrayAdapter : IWritableCollectionAdapter
    {
        private readonly IList _list;

        /// <summary>
        /// Next slot to fill; starts at 0 and only moves forward, one step per Add.
        /// </summary>
        private int _currentIndex;


        public Type ElementType { get; }

        /// <summary>
        /// Empty because a fixed-size list cannot be cleared; slots not reached by Add keep their
        /// previous values.
        /// </summary>
        public void Clear()
        {
        }

        public void Add(object o)
        {
            _list[_currentIndex] = o;
            _currentIndex++;
        }

        public ArrayAdapter(IList list, Type itemType)
        {
            _list = list;
            ElementType = itemType;
        }
    }

    /// <summary>
    /// Used for collections that implement IList&lt;T&gt; or ICollection&lt;T&gt; but not the
    /// non-generic IList, calling their public Clear and Add methods through reflection.
    /// </summary>
    private sealed class ReflectionInvokeAdapter : IWritableCollectionAdapter
    {
        private readonly object _genericCollection;

        private readonly MethodInfo _clearMethodInfo;

        private readonly MethodInfo _addMethodInfo;


        public Type ElementType { get; }

        public void Clear() => _clearMethodInfo.Invoke(_genericCollection, null);

        public void Add(object o)
        {
            object? addObject = null;
            if (o != null)
            {
                // An item whose runtime type is neither ElementType nor derived from it is
                // converted with Convert.ChangeType, e.g. a long 5 becomes an int for an int
                // element type; a failed conversion throws out of Add. Null items are passed on as
                // null.
                addObject = o.GetType().IsTypeOrDerivedType(ElementType) ? o : Convert.ChangeType(o, ElementType);
            }
            _addMethodInfo.Invoke(_genericCollection, [ addObject ]);
        }

        public ReflectionInvokeAdapter(
            object genericCollection, Type itemType, MethodInfo clearMethodInfo, MethodInfo addMethodInfo)
        {
            _genericCollection = genericCollection;
            ElementType = itemType;
            _clearMethodInfo = clearMethodInfo;
            _addMethodInfo = addMethodInfo;
        }
    }

    #endregion

    #endregion

    #region Keyed collection items adapter

    /// <summary>
    /// Keyed counterpart of the collection adapter: KeyType decides how the Key attribute is
    /// parsed, and ValueType is the default item type.
    /// </summary>
    private interface IWritableKeyedCollectionAdapter
    {
        Type KeyType { get; }
        Type ValueType { get; }

        void Clear();

        void Add(object key, object o);
    }

    #region Implementations

    /// <summary>
    /// Restores any IDictionary; entries are written with the key parsed to KeyType.
    /// </summary>
    private sealed class DictionaryAdapter : IWritableKeyedCollectionAdapter
    {
        private readonly IDictionary _dictionary;

        public Type ValueType { get; }

        public Type KeyType { get; }

        public void Clear() => _dictionary.Clear();

        /// <summary>
        /// Uses the indexer rather than Add, so a key repeated in the XML overwrites the earlier
        /// value instead of throwing.
        /// </summary>
        public void Add(object key, object o)
            => _dictionary[key] = o;

        public DictionaryAdapter(IDictionary dictionary)
        {
            _dictionary = dictionary;

            // Key and value types come from the dictionary's IDictionary<K,V> interface; a
            // non-generic dictionary falls back to object for both.
            if (!dictionary.GetType().IsGenericInterface(typeof(IDictionary<,>), out var keyType, out var valueType))
            {
                valueType = keyType = typeof(object);
            }

            keyType.AssertNoNull();
            valueType.AssertNoNull();

            ValueType = valueType;
            KeyType = keyType;
        }
    }

    /// <summary>
    /// Restores an IEnumeratedArray whose slots are addressed by enum values; the XML holds each
    /// key as the enum's text.
    /// </summary>
    private sealed class EnumeratedArrayAdapter : IWritableKeyedCollectionAdapter
    {
        private readonly IEnumeratedArray _enumeratedArray;

        private readonly Dictionary<string, Enum> _keys;


        public Type KeyType => typeof(string);

        public Type ValueType => _enumeratedArray.ValueType;

        /// <summary>
        /// Resets slots to their defaults rather than removing them; slots absent from the XML keep
        /// those defaults.
        /// </summary>
        public void Clear() => _enumeratedArray.ResetToDefaults();

        /// <summary>
        /// Keys are looked up by their enum text; a Key attribute that names no current enum key is
        /// silently skipped.
        /// </summary>
        public void Add(object key, object o)
        {
            if (_keys.TryGetValue((string)key, out var enumKeyValue))
            {
                enumKeyValue.AssertNoNull();
                _enumeratedArray[enumKeyValue] = o;
            }
        }

        public EnumeratedArrayAdapter(IEnumeratedArray enumeratedArray)
        {
            _enumeratedArray = enumeratedArray;

            // Maps each key's ToString() text back to the enum value. This is the same text
            // StoreObjectAsCollection writes into the Key attribute, so the two must stay in step.
            // Two keys with the same text would make ToDictionary throw.
            _keys = _enumeratedArray.GetKeys().ToDictionary(x => x.ToString(), x => x);
        }
    }

    #endregion

    #endregion

    #region Restore events

    /// <summary>
    /// Raised with the exception when restoring one member fails; that member is left as it was and
    /// restoring continues with the next element.
    /// </summary>
    public event Action<XmlSerializationTree, Exception>? RestoreErrorOccurred;

    #endregion

    #region Assisting methods

    /// <summary>
    /// Prefix table used in both directions: a full type name starting with a Key is written with
    /// that prefix replaced by its Value, and read back by the reverse replacement. Lookup takes
    /// the first match, so longer, more specific prefixes must stay above the shorter prefixes they
    /// start with.
    /// </summary>
    private static KeyValuePair<string, string>[] _typeNameAliases =
    [
        // {SCB}
        new("System.Windows.Media.SolidColorBrush", "{SCB}"),

        // {LGB}
        new("System.Windows.Media.LinearGradientBrush", "{LGB}"),

        // OC
        new("System.Collections.ObjectModel.ObservableCollection", "{OC}"),

        // {swm}
        new("System.Windows.Media", "{swm}"),

        // {fspne}
        new("FinSysPlatform.NetExtension", "{fspne}"),

        // {fspd}
        new("FinSysPlatform.Domain", "{fspd}"),

        // {fspc}
        new("FinSysPlatform.Common", "{fspc}"),

        // {fsps}
        new("FinSysPlatform.Services", "{fsps}"),

        // {fsp}
        new("FinSysPlatform", "{fsp}"),
    ];

    /// <summary>
    /// When null, a new SerializedPropertyInfoProviderDefault is used for each member lookup.
    /// Reassigned for the duration of a member that carries its own provider.
    /// </summary>
    public ISerializedPropertyInfoProvider? SerializedPropertyInfoProvider { get; set; }

    #endregion

    /// <summary>
    /// Explicit aliases, checked before the prefix table when reading a Type attribute or a Type
    /// value.
    /// </summary>
    private readonly Dictionary<string, Type> _aliasToTypeDictionary = new();

    /// <summary>
    /// Reverse of the alias map, checked first when writing a type name.
    /// </summary>
    private readonly Dictionary<Type, string> _typeToAliasDictionary = new();

    /// <summary>
    /// Registering the same alias twice throws from Dictionary.Add. A type given a second alias
    /// keeps its first one for writing, while both aliases are accepted when reading.
    /// </summary>
    public void AddTypeAlias(string alias, Type type)
    {
        _aliasToTypeDictionary.Add(alias, type);

        _typeToAliasDictionary.TryAdd(type, alias);
    }

    /// <summary>
    /// Element name of every collection and dictionary entry. A member named Item would therefore
    /// clash with collection items, which RestoreInternal refuses when the object is also a list.
    /// </summary>
    private const string CollectionXmlItemName = "Item";

    /// <summary>
    /// Written when a value's runtime type differs from its declared or item type, and read on
    /// restore to choose the instance type.
    /// </summary>
    private const string TypeAttributeName = "Type";

    /// <summary>
    /// Written when a member asks for StoreTypeFormat.AssemblyQualifiedName; holds the full name of
    /// the value type's assembly.
    /// </summary>
    private const string AssemblyAttributeName = "Assembly";

    /// <summary>
    /// Registers the C# keyword names, so these types appear as, e.g., Type="int" instead of the
    /// full System.Int32 name.
    /// </summary>
    public XmlSerializationTree()
    {
        AddTypeAlias("double", typeof(double));
        AddTypeAlias("float", typeof(float));
        AddTypeAlias("int", typeof(int));
        AddTypeAlias("uint", typeof(uint));
        AddTypeAlias("long", typeof(long));
        AddTypeAlias("ulong", typeof(ulong));
        AddTypeAlias("short", typeof(short));
        AddTypeAlias("ushort", typeof(ushort));
        AddTypeAlias("byte", typeof(byte));
        AddTypeAlias("sbyte", typeof(sbyte));
        AddTypeAlias("bool", typeof(bool));
        AddTypeAlias("char", typeof(char));
        AddTypeAlias("string", typeof(string));
    }

    /// <summary>
    /// Looks up a serializer for the type, with Nullable&lt;T&gt; unwrapped to T. An
    /// ObjectSerializerAttribute on the type wins and yields a fresh instance on every call;
    /// otherwise the SerializerRegistry result is used. Null means the primitive and structural
    /// paths must handle the type.
    /// </summary>
    private static IObjectSerializer? FindObjectSerializerForType(Type type)
    {
        var tc = type.SkipNullable();
        var objectSerializerType = tc.GetCustomAttribute<ObjectSerializerAttribute>()?.Type;
        return objectSerializerType != null ? (IObjectSerializer?)Activator.CreateInstance(objectSerializerType)
            : SerializerRegistry.FindSerializer(tc);
    }

    /// <summary>
    /// Members come ordered by their Order value; OrderBy is stable, so equal orders keep the
    /// provider's sequence. The same list drives both store and restore.
    /// </summary>
    private IEnumerable<SerializedPropertyInfo> GetMembersToStore(Type t)
    {
        if (SerializedPropertyInfoProvider != null)
        {
            return SerializedPropertyInfoProvider.GetMembers(t).OrderBy(x => x.Order);
        }
        return new SerializedPropertyInfoProviderDefault().GetMembers(t).OrderBy(x => x.Order);
    }

    /// <summary>
    /// Parses text into the given type, unwrapping Nullable&lt;T&gt; first. Returns false only for
    /// types it does not know, so the caller moves on to arrays, XML nodes and nested objects; a
    /// known type with malformed text throws from the parser instead.
    /// </summary>
    private bool TryConvertPrimitiveObjectFromString(Type type, string? text, out object? propValue)
    {
        var underlyingType = type.SkipNullable();
        // Strings are returned as they are, so null text stays null and empty text stays empty.
        if (underlyingType == typeof(string))
        {
            propValue = text;
            return true;
        }

        if (underlyingType.IsEnum)
        {
            // Enum.Parse accepts the member name written by Enum.ToString, comma-separated flag
            // names, or a number.
            propValue = ReturnNullableValue(s => Enum.Parse(underlyingType!, s));
            return true;
        }

        if (underlyingType == typeof(bool))
        {
            // Checked before XmlConvert because Boolean.ToString writes "True"/"False", which
            // XmlConvert.ToBoolean does not accept; XmlConvert covers "true", "false", "1" and
            // "0".
            if (text == "False")
            {
                propValue = false;
                return true;
            }

            if (text == "True")
            {
                propValue = true;
                return true;
            }

            propValue = ReturnNullableValue(s => XmlConvert.ToBoolean(s));
        }
        else if (underlyingType == typeof(DateTime))
        {
            // RoundtripKind keeps the Kind (UTC, local or unspecified) written by
            // TryConvertPrimitiveObjectToString.
            propValue = ReturnNullableValue(s => XmlConvert.ToDateTime(s, XmlDateTimeSerializationMode.RoundtripKind));
        }
        else if (underlyingType == typeof(double))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToDouble(s));
        }
        else if (underlyingType == typeof(decimal))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToDecimal(s));
        }
        else if (underlyingType == typeof(float))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToSingle(s));
        }
        else if (underlyingType == typeof(long))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToInt64(s));
        }
        else if (underlyingType == typeof(ulong))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToUInt64(s));
        }
        else if (underlyingType == typeof(int))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToInt32(s));
        }
        else if (underlyingType == typeof(uint))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToUInt32(s));
        }
        else if (underlyingType == typeof(short))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToInt16(s));
        }
        else if (underlyingType == typeof(ushort))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToUInt16(s));
        }
        else if (underlyingType == typeof(byte))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToByte(s));
        }
        else if (underlyingType == typeof(sbyte))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToSByte(s));
        }
        else if (underlyingType == typeof(Guid))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToGuid(s));
        }
        else if (underlyingType == typeof(TimeSpan))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToTimeSpan(s));
        }
        else if (underlyingType == typeof(TimeOnly))
        {
            // TimeOnly travels as an xs:duration of the time since midnight, e.g. 13:30 becomes
            // PT13H30M.
            propValue = ReturnNullableValue(s => TimeOnly.FromTimeSpan(XmlConvert.ToTimeSpan(s)));
        }
        else if (underlyingType == typeof(DateTimeOffset))
        {
            propValue = ReturnNullableValue(s => XmlConvert.ToDateTimeOffset(s));
        }
        else if (underlyingType == typeof(Type))
        {
            // Type values are resolved through the alias tables with no assumed type, so an
            // unresolvable name gives null.
            propValue = GetTypeFromXmlString(text, null);
        }
        else if (underlyingType == typeof(System.Drawing.Color))
        {
            // Uses the invariant ColorConverter text; null text yields Black.
            propValue = text != null ? new System.Drawing.ColorConverter().ConvertFromInvariantString(text) : System.Drawing.Color.Black;
        }
        else if (underlyingType.IsPrimitive)
        {
            // Remaining primitives, such as char, go through Convert.ChangeType with the invariant
            // culture.
            propValue = ReturnNullableValue(s => Convert.ChangeType(s, underlyingType, CultureInfo.InvariantCulture));
        }
        else
        {
            propValue = null;
            return false;
        }

        return true;

        // Empty or null text yields null for a Nullable<T> target and the default value otherwise:
        // "" becomes null for int? and 0 for int. Non-empty text goes to the parser.
        object? ReturnNullableValue(Func<string, object?> func)
            => !text.IsNullOrEmpty() ? func(text!) : (type.IsNullableType() ? null : Activator.CreateInstance(type));
    }

    /// <summary>
    /// Formats values in the invariant XML forms that TryConvertPrimitiveObjectFromString parses.
    /// Returns true with a null result for null, and false only for types it does not know.
    /// </summary>
    private bool TryConvertPrimitiveObjectToString(object? v, out string? result)
    {
        if (v == null)
        {
            result = null;
            return true;
        }

        switch (v)
        {
            case string s:
                result = s;
                break;

            // Matched before the primitive fallback, so enums are written by name (e.g. "Red", or
            // "A, B" for flags) rather than by number.
            case Enum e:
                result = e.ToString();
                break;

            // XmlConvert writes lower-case "true"/"false", which the parser accepts through
            // XmlConvert.ToBoolean.
            case bool b:
                result = XmlConvert.ToString(b);
                break;

            case double d:
                result = XmlConvert.ToString(d);
                break;

            case decimal d:
                result = XmlConvert.ToString(d);
                break;

            case float f:
                result = XmlConvert.ToString(f);
                break;

            case char c:
                result = XmlConvert.ToString(c);
                break;

            case int i:
                result = XmlConvert.ToString(i);
                break;

            case long l:
                result = XmlConvert.ToString(l);
                break;

            case ulong ul:
                result = XmlConvert.ToString(ul);
                break;

            case short sh:
                result = XmlConvert.ToString(sh);
                break;

            case ushort ush:
                result = XmlConvert.ToString(ush);
                break;

            case byte by:
                result = XmlConvert.ToString(by);
                break;

            case sbyte sb:
                result = XmlConvert.ToString(sb);
                break;

            case DateTime time:
                result = XmlConvert.ToString(time, XmlDateTimeSerializationMode.RoundtripKind);
                break;

            case Guid guid:
                result = XmlConvert.ToString(guid);
                break;

            case TimeSpan span:
                result = XmlConvert.ToString(span);
                break;

            case TimeOnly timeOnly:
                result = XmlConvert.ToString(timeOnly.ToTimeSpan());
                break;

            case DateTimeOffset value:
                result = XmlConvert.ToString(value);
                break;

            // Matched explicitly because the runtime type of a Type value is a subclass of Type;
            // the name goes through the alias tables, e.g. typeof(int) is written as "int".
            case Type t:
                result = GetXmlFormattedTypeName(t);
                break;

            case System.Drawing.Color color:
                result = new System.Drawing.ColorConverter().ConvertToInvariantString(color);
                break;

            default:
                // Other primitives are written with Convert.ChangeType in the invariant culture.
                if (v.GetType().SkipNullable().IsPrimitive)
                {
                    result = (string?)Convert.ChangeType(v, typeof(string), CultureInfo.InvariantCulture);
                    break;
                }
                result = null;
                return false;
        }
        return true;
    }

    /// <summary>
    /// Restores a value that fits in one node: explicit null, serializer output, primitive text, an
    /// array or embedded XML. Returns false when none applies, leaving propValue untouched so the
    /// caller creates an instance and recurses. storeSerializerType and encryptionKey come from the
    /// member's settings.
    /// </summary>
    private bool RestoreObjectAsKnownTypeValue(
        Type type, ref object? propValue, XmlNode xmlNode, Type? storeSerializerType, string? encryptionKey)
    {
        // Encrypted members hold AES text made with the member's key; empty text is never
        // encrypted, so it is passed through as it is.
        string? DecryptString(string? text)
            => encryptionKey == null || text.IsNullOrEmpty() ? text : CryptHelper.DecryptByAes(text, encryptionKey);

        // The IsNull marker written by StoreObjectAsKnownTypeValue takes precedence over any
        // content.
        if (xmlNode.Attributes != null && xmlNode.Attributes["IsNull"] != null)
        {
            propValue = null;
            return true;
        }

        var objectSerializer = storeSerializerType != null ? (IObjectSerializer?)Activator.CreateInstance(storeSerializerType) : FindObjectSerializerForType(type);

        // Decrypted before either the serializer or the primitive parser sees the text.
        var text = DecryptString(xmlNode.InnerText);

        if (objectSerializer != null)
        {
            var firstChild = xmlNode!.FirstChild;
            // A serializer that stored an XML element gets that element back; one that stored
            // plain text gets the decrypted text.
            propValue = firstChild is { NodeType: XmlNodeType.Element } ? objectSerializer.Restore(new(xmlNode.FirstChild)) : objectSerializer.Restore(new(text));
            return true;
        }

        if (TryConvertPrimitiveObjectFromString(type, text, out var pv))
        {
            propValue = pv;
            return true;
        }

        // Arrays are restored into a temporary List<T> through the collection path, then copied
        // into a new array of exactly the restored length, e.g. three Item elements give a
        // length-3 array.
        if (type.IsArray)
        {
            var itemType = type.GetElementType().GetValueOrThrow();
            if (Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType)) is IList list)
            {
                RestoreInternal(list, xmlNode);
                propValue = Array.CreateInstance(itemType, list.Count);
                var values = (IList)propValue;
                for (var i = 0; i < list.Count; i++)
                {
                    values[i] = list[i];
                }
            }

            return true;
        }

        // Embedded XML: the first child node is imported into a new XmlDocument. An XmlDocument
        // target gets the whole document; any other XmlNode target gets the imported node only
        // when its type fits, and propValue stays unchanged otherwise.
        if (type.IsTypeOrDerivedType<XmlNode>() && xmlNode.HasChildNodes && xmlNode.ChildNodes != null)
        {
            var document = new XmlDocument();
            var node = xmlNode.ChildNodes[0];
            node.AssertNoNull();
            var newChild = document.ImportNode(node, true);
            document.AppendChild(newChild);
            if (type.IsTypeOrDerivedType<XmlDocument>())
            {
                propValue = document;
            }
            else if (newChild.GetType().IsTypeOrDerivedType(type))
            {
                propValue = newChild;
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Values that are not an XmlNode are left to the next strategy.
    /// </summary>
    private bool StoreObjectAsRawXml(object? v, XmlNode element, XmlDocument doc)
    {
        if (v is not XmlNode xmlNode)
        {
            return false;
        }
        // XmlNode to break this relation into pieces
        var newNode = doc.ImportNode(xmlNode, true);
        element.AppendChild(newNode);
        return false;
    }

    /// <summary>
    /// Writes each entry of an enumerable as an Item child and reports through count how many
    /// values were written, nested values included. Returns false for null, for non-enumerable
    /// values and for types marked with StoreDisableCollectionAttribute.
    /// </summary>
    private bool StoreObjectAsCollection(object? v, XmlNode element, XmlDocument doc, out int count)
    {
        count = 0;
        if (v == null)
        {
            return false;
        }

        // A Type value is checked as typeof(Type) itself rather than its runtime subclass.
        var targetType = v is Type ? typeof(Type) : v.GetType();

        if (v is not IEnumerable collectionContent || targetType.GetCustomAttribute<StoreDisableCollectionAttribute>() != null)
        {
            return false;
        }

        // When the value is an ICollection, its SyncRoot is held for the whole enumeration and
        // released in the finally block even if writing an item throws.
        object? syncRoot = null;
        var col = v as ICollection;
        if (col != null)
        {
            syncRoot = col.SyncRoot;
        }

        if (syncRoot != null)
        {
            Monitor.Enter(syncRoot);
        }

        try
        {
            switch (v)
            {
                // A non-empty dictionary writes one Item per key, with the key in the Key
                // attribute and the value as content; an empty dictionary falls to the default
                // case, which writes nothing.
                case IDictionary { Count: > 0 } dict:
                {
                    if (!targetType.IsGenericInterface(typeof(IDictionary<,>), out var genKeyType, out var genValueType))
                    {
                        genKeyType = genValueType = typeof(object);
                    }
                    var keyStore = FindObjectSerializerForType(genKeyType.GetValueOrThrow());
                    foreach (var key in dict.Keys)
                    {
                        var itemNode = doc.CreateElement(CollectionXmlItemName);

                        // Key text comes from a key serializer if one exists, then the primitive
                        // formatter, then ToString(); the restore side parses keys with the same
                        // precedence.
                        string keyStr;
                        if (keyStore != null)
                        {
                            var odata = keyStore.Store(key);
                            if (odata.XmlNode != null)
                            {
                                throw new NotImplementedException();
                            }
                            keyStr = odata.PlainText!;
                        }
                        else if (!TryConvertPrimitiveObjectToString(key, out keyStr))
                        {
                            keyStr = key.ToString()!;
                        }
                        itemNode.SetAttribute("Key", keyStr);

                        var item = dict[key];
                        // A Type attribute with the full type name is written only when the
                        // value's runtime type differs from the dictionary's value type, e.g. a
                        // derived instance in a Dictionary<string, Base>.
                        if (item != null && genValueType != item.GetType())
                        {
                            itemNode.SetAttribute(TypeAttributeName, item.GetType().FullName);
                        }

                        element.AppendChild(itemNode);
                        // A single-node value counts as one; any other value is stored recursively
                        // as a nested object and adds its own count.
                        if (StoreObjectAsKnownTypeValue(item, itemNode, doc, null, null))
                        {
                            ++count;
                        }
                        else if (item != null)
                        {
                            count += StoreInternal(item, itemNode, doc);
                        }
                    }
                }
                    break;

                // An enumerated array writes every key, including slots still holding their
                // default, using the key's ToString() text.
                case IEnumeratedArray ea:
                {
                    var valueType = ea.ValueType;
                    foreach (var key in ea.GetKeys())
                    {
                        var node = doc.CreateElement(CollectionXmlItemName);
                        node.SetAttribute("Key", key.ToString());

                        var item = ea[key];
                        if (item != null && valueType != item.GetType())
                        {
                            node.SetAttribute(TypeAttributeName, item.GetType().FullName);
                        }

                        element.AppendChild(node);
                        if (StoreObjectAsKnownTypeValue(item, node, doc, null, null))
                        {
                            ++count;
                        }
                        else if (item != null)
                        {
                            count += StoreInternal(item, node, doc);
                        }
                    }
                }
                    break;

                default:
                {
                    // The element type comes from IEnumerable<T>; for a non-generic enumerable it
                    // stays null, so every non-null item gets a Type attribute.
                    targetType.IsGenericInterface(typeof(IEnumerable<>), out var genValueType);

                    // ReSharper disable once GenericEnumeratorNotDisposed
                    // ReSharper disable once PossibleNullReferenceException
                    foreach (var item in collectionContent)
                    {
                        // Example: a List<int> holding 1 and 2 produces
                        // <Item>1</Item><Item>2</Item> and a count of 2; a null item produces
                        // <Item IsNull="true"/>.
                        var node = doc.CreateElement(CollectionXmlItemName);

                        if (item != null && genValueType != item.GetType())
                        {
                            node.SetAttribute(TypeAttributeName, item.GetType().FullName);
                        }
                        
                        element.AppendChild(node);
                        if (StoreObjectAsKnownTypeValue(item, node, doc, null, null))
                        {
                            ++count;
                        }
                        else if (item != null)
                        {
                            count += StoreInternal(item, node, doc);
                        }
                    }
                }
                    break;
            }
        }
        finally
        {
            if (syncRoot != null)
            {
                Monitor.Exit(syncRoot);
            }
        }

        return true;
    }

    /// <summary>
    /// Writes a value that fits in one node: null marker, serializer output, primitive text or
    /// imported XML. Returns false when the value needs structural storage.
    /// </summary>
    private bool StoreObjectAsKnownTypeValue(object? v, XmlNode xmlNode, XmlDocument doc,
        Type? storeSerializerType, string? encryptionKey)
    {
        // Encrypts non-empty text with the member's key through CryptHelper;
        // RestoreObjectAsKnownTypeValue decrypts it with the same key.
        string? ToXmlText(string? text)
            => encryptionKey == null || text.IsNullOrEmpty() ? text : CryptHelper.EncryptByAes(text, encryptionKey);

        if (v == null)
        {
            // Only elements can carry the marker; a null with any other node type is still
            // reported as stored.
            if (xmlNode is XmlElement element)
            {
                element.SetAttribute("IsNull", "true");
            }
            return true;
        }

        var type = v.GetType();

        // An explicit serializer type from the member settings overrides lookup by the runtime
        // type.
        var os = storeSerializerType != null ? (IObjectSerializer?)Activator.CreateInstance(storeSerializerType) : FindObjectSerializerForType(type);
        if (os != null)
        {
            var odata = os.Store(v);
            if (odata.XmlNode != null)
            {
                if (odata.XmlNode is XmlDocument)
                {
                    throw new NotImplementedException("Saving the whole XML document is not implemented yet");
                }
                // Serializer output is imported into this document before being appended, because
                // a node cannot be appended to a document it does not belong to.
                xmlNode.AppendChild(doc.ImportNode(odata.XmlNode, true));
            }
            else if (odata.PlainText != null)
            {
                xmlNode.InnerText = ToXmlText(odata.PlainText);
            }
            return true;
        }

        if (TryConvertPrimitiveObjectToString(v, out var text))
        {
            // It might be tempting to set "IsNull" attribute on a null value, but when TryConvertPrimitiveObjectToString
            // returns true for null value, it means a deliberate decision to serialize null as InnerText
            if (!text.IsNullOrEmpty())
            {
                // Empty text leaves the node empty. When called from StoreInternal, a node with no
                // content and no attributes is never appended, so an empty-string member is left
                // out of the XML.
                xmlNode.InnerText = ToXmlText(text);
            }
            return true;
        }

        if (v is XmlNode node)
        {
            var newChild = doc.ImportNode(node, true);
            xmlNode.AppendChild(newChild);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Picks an adapter: non-generic IList first (slot-filling for fixed size, appending
    /// otherwise), then IList&lt;T&gt;, then ICollection&lt;T&gt; through reflection. Returns null
    /// for null input, for types marked with StoreDisableCollectionAttribute and for anything else.
    /// </summary>
    [CanBeNull]
    private static IWritableCollectionAdapter? TryToCreateWritableCollectionAdapter([CanBeNull] object? o)
    {
        if (o == null)
        {
            return null;
        }

        if (o.GetType().GetCustomAttribute<StoreDisableCollectionAttribute>() != null)
        {
            return null;
        }

        var objectType = o.GetType();

        if (o is IList list)
        {
            // A non-generic IList that does not implement IList<T> uses object as its item type.
            if (!objectType.IsGenericInterface(typeof(IList<>), out var itemType))
            {
                itemType = typeof(object);
            }

            itemType.AssertNoNull();

            return list.IsFixedSize ? new ArrayAdapter(list, itemType) : new ListAdapter(list, itemType);
        }

        if (objectType.IsGenericInterface(typeof(IList<>), out var ilType))
        {
            ilType.AssertNoNull();

            return new ReflectionInvokeAdapter(o, ilType,
                objectType.GetMethod("Clear").GetValueOrThrow(), objectType.GetMethod("Add").GetValueOrThrow());
        }
        if (objectType.IsGenericInterface(typeof(ICollection<>), out var icType))
        {
            icType.AssertNoNull();

            return new ReflectionInvokeAdapter(o, icType,
                objectType.GetMethod("Clear").GetValueOrThrow(), objectType.GetMethod("Add").GetValueOrThrow());
        }

        return null;
    }

    /// <summary>
    /// Dictionaries and enumerated arrays are the only keyed targets. RestoreInternal tries this
    /// before the plain collection adapter, so a dictionary is never treated as a list of entries.
    /// </summary>
    private static IWritableKeyedCollectionAdapter? TryToCreateWritableKeyedCollectionAdapter(object? o)
    {
        if (o == null)
        {
            return null;
        }

        if (o.GetType().GetCustomAttribute<StoreDisableCollectionAttribute>() != null)
        {
            return null;
        }

        if (o is IDictionary dict)
        {
            return new DictionaryAdapter(dict);
        }
        if (o is IEnumeratedArray ea)
        {
            return new EnumeratedArrayAdapter(ea);
        }

        return null;
    }

    /// <summary>
    /// An explicit Name from the provider wins. Otherwise auto-property backing fields are reduced
    /// to the property name: "&lt;Foo&gt;k__BackingField" has length 20, and Substring(1, 20 - 16 -
    /// 1) gives "Foo".
    /// </summary>
    private static string GetXmlFormattedMemberName(SerializedPropertyInfo propertyInfo)
    {
        if (propertyInfo.Name != null)
        {
            return propertyInfo.Name;
        }

        var memberInfo = propertyInfo.MemberInfo;
        if (memberInfo.Name.StartsWith("<") && memberInfo.Name.EndsWith(">k__BackingField"))
        {
            var s = memberInfo.Name;
            return s.Substring(1, s.Length - 16 - 1);
        }

        return memberInfo.Name;
    }

    /// <summary>
    /// Writes a type name: an explicit alias first, else the full name with the first matching
    /// prefix replaced. Example: System.Windows.Media.Pen matches "System.Windows.Media" and
    /// becomes "{swm}.Pen", while an exact match such as System.Windows.Media.SolidColorBrush
    /// becomes "{SCB}".
    /// </summary>
    private string GetXmlFormattedTypeName(Type t)
    {
        if (_typeToAliasDictionary.TryGetValue(t, out string? typeAlias))
        {
            return typeAlias;
        }

        var res = t.FullName!;

        if (!res.IsNullOrEmpty())
        {
            int i = _typeNameAliases.FirstIndex(x => res.StartsWith(x.Key));
            if (i != -1)
            {
                var kv = _typeNameAliases[i];
                if (kv.Key == res)
                {
                    res = kv.Value;
                }
                else
                {
                    res = kv.Value + res[kv.Key.Length..];
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Reverses GetXmlFormattedTypeName: explicit alias, then the prefix table on the alias side,
    /// then the text as a full name. Empty text returns assumedType, which is how items without a
    /// usable Type attribute fall back to the declared type.
    /// </summary>
    private Type? GetTypeFromXmlString(string? text, Type? assumedType)
    {
        if (text.IsNullOrEmpty())
        {
            return assumedType;
        }

        if (_aliasToTypeDictionary.TryGetValue(text!, out var resType))
        {
            return resType;
        }

        // Example: "{swm}.Pen" starts with "{swm}" and is expanded to System.Windows.Media.Pen
        // before resolution.
        int i = _typeNameAliases.FirstIndex(x => text!.StartsWith(x.Value));
        if (i == -1)
        {
            return GetType(text!);
        }

        var kv = _typeNameAliases[i];
        if (text == kv.Value)
        {
            return GetType(kv.Key);
        }

        return GetType(kv.Key + text![kv.Value.Length..]);

        // When an assumed type is given, it is returned directly on a name match, and a resolved
        // type not assignable to it yields null. Collection restores skip such items, and member
        // restores fall back to the runtime type of the current value.
        Type? GetType(string fullName)
        {
            if (assumedType != null && assumedType.FullName == fullName)
            {
                return assumedType;
            }
            var resolvedType = TypeHelper.GetTypeFromName(fullName);
            if (resolvedType != null && assumedType != null && !assumedType.IsAssignableFrom(resolvedType))
            {
                return null;
            }
            return resolvedType;
        }
    }

    /// <summary>
    /// Fills the existing object o from parent's children: keyed entries, then plain collection
    /// items (only when o is not keyed), then members matched by element name. OnRestoreBegin and
    /// OnRestoreEnd always bracket the work, even when parent is empty and nothing changes.
    /// </summary>
    protected void RestoreInternal(object o, XmlNode parent)
    {
        if (o is IRestoreEventHandler eh)
        {
            eh.OnRestoreBegin();
        }

        try
        {
            // An empty node leaves the object unchanged, collection contents included, because
            // Clear is only called after this check.
            if (!parent.HasChildNodes)
            {
                return;
            }

            var writableKeyedCollectionAdapter = TryToCreateWritableKeyedCollectionAdapter(o);
            if (writableKeyedCollectionAdapter != null)
            {
                var keyType = writableKeyedCollectionAdapter.KeyType;
                var valueType = writableKeyedCollectionAdapter.ValueType;

                // Cleared before reading so the result mirrors the XML; entries are added in
                // document order.
                writableKeyedCollectionAdapter.Clear();

                foreach (XmlNode node in parent.ChildNodes!)
                {
                    if (node.Name != CollectionXmlItemName)
                    {
                        continue;
                    }

                    object? propValue = null;
                    var typeAttr = node.Attributes?[TypeAttributeName];
                    if (node.Attributes?[AssemblyAttributeName] != null)
                    {
                        throw new NotImplementedException("Handling assembly-referenced types is not implemented yet");
                    }
                    // Item type: the Type attribute resolved against the adapter's value type,
                    // else the value type itself.
                    var itemType = valueType;
                    if (typeAttr != null)
                    {
                        itemType = GetTypeFromXmlString(typeAttr.Value, itemType);
                    }

                    var keyAttr = node.Attributes?["Key"];
                    object? key;
                    // Key parsing mirrors the store side: key serializer, then primitive parser,
                    // then the raw attribute string.
                    var objectSerializer = FindObjectSerializerForType(keyType);
                    if (objectSerializer != null)
                    {
                        key = objectSerializer.Restore(new (keyAttr?.Value));
                    }
                    else if (!TryConvertPrimitiveObjectFromString(keyType, keyAttr?.Value, out key))
                    {
                        key = keyAttr?.Value;
                    }

                    // Entries without a key or with an unresolvable type are skipped. Values that
                    // do not fit in one node are created with a parameterless constructor and
                    // filled recursively.
                    if (itemType != null && key != null)
                    {
                        if (!RestoreObjectAsKnownTypeValue(itemType, ref propValue, node, null, null))
                        {
                            propValue = Activator.CreateInstance(itemType);
                            propValue.AssertNoNull();
                            RestoreInternal(propValue, node);
                        }
                        writableKeyedCollectionAdapter.Add(key, propValue);
                    }
                }
            }

            // Only non-keyed objects get a list adapter, so dictionary Item elements are not read
            // a second time.
            var writableCollectionAdapter = writableKeyedCollectionAdapter == null ? TryToCreateWritableCollectionAdapter(o) : null;
            if (writableCollectionAdapter != null)
            {
                var itemType = writableCollectionAdapter.ElementType;

                writableCollectionAdapter.Clear();

                foreach (XmlNode node in parent.ChildNodes!)
                {
                    if (node.Name != CollectionXmlItemName)
                    {
                        continue;
                    }
                    object? p = null;
                    var typeAttr = node.Attributes?[TypeAttributeName];
                    var pt = itemType;
                    if (typeAttr != null)
                    {
                        pt = GetTypeFromXmlString(typeAttr.Value, pt);
                    }

                    // Type attribute may be absent if target type is declared in XML root element
                    if (pt != null)
                    {
                        if (!RestoreObjectAsKnownTypeValue(pt, ref p, node, null, null))
                        {
                            p = Activator.CreateInstance(pt);
                            p.AssertNoNull();
                            RestoreInternal(p, node);
                        }
                        writableCollectionAdapter.Add(p);
                    }
                }
            }

            // Maps element name to member; two members with the same formatted name make
            // ToDictionary throw.
            var membersToRestore = GetMembersToStore(o.GetType()).ToDictionary(GetXmlFormattedMemberName, info => info);

            if (!membersToRestore.Any())
            {
                return;
            }

            // A list's items and a member named Item would share element names, so this
            // combination is refused.
            if (membersToRestore.ContainsKey(CollectionXmlItemName) && writableCollectionAdapter != null)
            {
                throw new NotImplementedException("Item is reserved XML item name");
            }

            // Each child element is matched to a member by name; unknown names, including the Item
            // elements of collections, are ignored here.
            for (var i = 0; i < parent.ChildNodes!.Count; i++)
            {
                var node = parent.ChildNodes[i];
                var nodeName = node!.Name;

                if (!membersToRestore.TryGetValue(nodeName, out var propertyInfo))
                {
                    continue;
                }

                propertyInfo.AssertNoNull();

                var memberInfo = propertyInfo!.MemberInfo;

                // Saved and put back after this member, so a member-specific provider only affects
                // that member's subtree.
                var savedSerializedPropertyInfoProvider = SerializedPropertyInfoProvider;

                if (propertyInfo.SerializedPropertyInfoProvider != null)
                {
                    SerializedPropertyInfoProvider = propertyInfo.SerializedPropertyInfoProvider;
                }

                // Instance type precedence: the member's RestoreInstanceType, else the declared
                // type overridden by a Type attribute, else the runtime type of the current value.
                var pt = propertyInfo.RestoreInstanceType;

                var pi = memberInfo as PropertyInfo;
                var fi = memberInfo as FieldInfo;
                
                if (pt == null)
                {
                    if (pi != null)
                    {
                        pt = pi.PropertyType;
                    }

                    if (fi != null)
                    {
                        pt = fi.FieldType;
                    }

                    var typeAttr = node.Attributes?[TypeAttributeName];
                    if (typeAttr != null)
                    {
                        pt = GetTypeFromXmlString(typeAttr.Value, pt);
                    }
                }

                Action<object, object?>? pSet = null;
                Func<object, object?>? pGet = null;

                // Read-only properties get no setter, so they can only be restored in place
                // through the nested-object branch.
                if (pi != null)
                {
                    if (pi.CanWrite)
                    {
                        pSet = pi.SetValue;
                    }
                    pGet = pi.GetValue;
                }
                else if (fi != null)
                {
                    pSet = fi.SetValue;
                    pGet = fi.GetValue;
                }

                if (pt == null)
                {
                    if (pGet != null)
                    {
                        pt = pGet(o)?.GetType();
                    }
                }

                if (pt != null)
                {
                    try
                    {
                        object? p = null;

                        // A member with a collection restore handler bypasses single-node
                        // restoring so that the handler branch below can take it.
                        if (propertyInfo.CollectionRestoreHandlerType == null && RestoreObjectAsKnownTypeValue(pt, ref p, node, propertyInfo.SerializerType, propertyInfo.EncryptionKey))
                        {
                            if (pSet != null)
                            {
                                var needToSetValue = true;
                                // With OptimizeEqualValueRestore the setter is skipped when the
                                // current value already equals the restored one, first by
                                // ObjectEqualityHelper, then by a registered serializer that also
                                // implements IEqualityComparer.
                                if (propertyInfo.OptimizeEqualValueRestore && pGet != null)
                                {
                                    var existingValue = pGet(o);

                                    // Use instance SameValueComparer
                                    if (ObjectEqualityHelper.IsSameValue(existingValue, p))
                                    {
                                        needToSetValue = false;
                                    }
                                    else if (existingValue != null && SerializerRegistry.FindSerializer(existingValue.GetType()) is IEqualityComparer c && c.Equals(existingValue, p))
                                    {
                                        needToSetValue = false;
                                    }
                                }

                                if (needToSetValue)
                                {
                                    pSet(o, p);
                                }
                            }
                        }
                        else if (typeof(ICollection).IsAssignableFrom(pt) && propertyInfo.CollectionRestoreHandlerType != null && pGet != null)
                        {
                            // The handler builds items from a key read from the child element
                            // named by CollectionRestoreHandlerItemKeyProperty; items with no such
                            // child or a null CreateItem result are skipped.
                            var handler = (ICollectionRestoreHandler?)Activator.CreateInstance(propertyInfo.CollectionRestoreHandlerType);
                            handler.AssertNoNull();
                            var pv = pGet(o);

                            // pGet is expected NOT to return null if there are no content for the collection. It always returns a collection instance

                            if (pv != null)
                            {
                                // The handler is given the owning object and its existing
                                // collection; no new collection is created here.
                                handler!.Initialize(o, (ICollection)pv);

                                if (node.HasChildNodes)
                                {
                                    foreach (XmlNode collectionItemNode in node.ChildNodes)
                                    {
                                        if (collectionItemNode.Name != CollectionXmlItemName)
                                        {
                                            continue;
                                        }

                                        string? key = null;
                                        if (!propertyInfo.CollectionRestoreHandlerItemKeyProperty.IsNullOrEmpty())
                                        {
                                            var keyNode = collectionItemNode[propertyInfo.CollectionRestoreHandlerItemKeyProperty!];
                                            if (keyNode != null)
                                            {
                                                key = keyNode.InnerText;
                                            }
                                        }
                                        // So, the collection item is successfully read
                                        if (key != null)
                                        {
                                            var item = handler.CreateItem(key);
                                            if (item != null)
                                            {
                                                // The item is going to be instantiated here.
                                                // Then it's passed as CLO to the RestoreInternal().
                                                // If the item is serializable with plain text/inner XML
                                                // it is OK to allow restoring: after the "AddItem" another value may be assigned
                                                // to that field or property: RestoreInternal() will entirely feel empty.

                                                if (!RestoreObjectAsKnownTypeValue(item.GetType(), ref item, collectionItemNode, null, null))
                                                {
                                                    item.AssertNoNull();
                                                    RestoreInternal(item, collectionItemNode);
                                                }
                                                // No need to check item for "null" as before this cycle there was exactly the same check

                                                item.AssertNoNull();
                                                handler.AddItem(item, key);
                                            }
                                        }
                                    }
                                }
                            }
                            // In case pv == null the collection will stay unrestored
                        }
                        else
                        {
                            if (pGet != null)
                            {
                                // Missing nested objects are created first: arrays through a
                                // constructor taking a length, sized by the child node count,
                                // other types through their parameterless constructor. Without a
                                // setter the new instance is discarded and nothing is restored.
                                if (pGet(o) == null)
                                {
                                    object? v;
                                    if (pt.IsArray)
                                    {
                                        var constructorWithLength = pt.GetConstructor([ typeof(int) ]);
                                        if (constructorWithLength != null)
                                        {
                                            v = constructorWithLength.Invoke([ node.ChildNodes!.Count ]);
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException(
                                                "Cannot create a collection: no appropriate constructor available");
                                        }
                                    }
                                    else
                                    {
                                        v = Activator.CreateInstance(pt);
                                    }

                                    pSet?.Invoke(o, v);
                                }
                                var pv = pGet(o);
                                if (pv != null)
                                {
                                    // The current value is filled in place, so other references to
                                    // the same instance see the restored data.
                                    RestoreInternal(pv, node);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors from one member are reported and swallowed; later members are
                        // still restored.
                        RestoreErrorOccurred?.Invoke(this, e);
                    }
                }

                SerializedPropertyInfoProvider = savedSerializedPropertyInfoProvider;
            }
        }
        finally
        {
            if (o is IRestoreEventHandler eh1)
            {
                eh1.OnRestoreEnd();
            }
        }
    }

    /// <summary>
    /// Writes o's members as child elements of parent, then o itself if it is a single-node value,
    /// XML or a collection, and returns how many values were written. OnStoreBegin and OnStoreEnd
    /// bracket the walk, and an ILockable's SyncRoot is held throughout and released in a finally
    /// block.
    /// </summary>
    protected int StoreInternal(object o, XmlNode parent, XmlDocument doc)
    {
        var count = 0;

        if (o is IStoreEventHandler eh)
        {
            eh.OnStoreBegin();
        }

        try
        {
            object? syncRoot = null;
            if (o is ILockable lockable)
            {
                syncRoot = lockable.SyncRoot;
            }

            if (syncRoot != null)
            {
                Monitor.Enter(syncRoot);
            }

            try
            {
                foreach (var propertyInfo in GetMembersToStore(o.GetType()))
                {
                    var saveInfo = SerializedPropertyInfoProvider;
                    if (propertyInfo.SerializedPropertyInfoProvider != null)
                    {
                        SerializedPropertyInfoProvider = propertyInfo.SerializedPropertyInfoProvider;
                    }

                    object? pv;
                    Type type;

                    var member = propertyInfo.MemberInfo;

                    switch (member)
                    {
                        case PropertyInfo pi:
                        {
                            // Write-only properties are skipped; the provider is put back before
                            // continuing.
                            if (!pi.CanRead)
                            {
                                SerializedPropertyInfoProvider = saveInfo;
                                continue;
                            }

                            pv = pi.GetValue(o);
                            type = pi.PropertyType;
                            break;
                        }
                        case FieldInfo fi:
                            pv = fi.GetValue(o);
                            type = fi.FieldType;
                            break;
                        default:
                            // Providers may only return properties and fields.
                            throw new InvalidOperationException();
                    }

                    // Null members produce no element, so on restore they keep whatever value the
                    // object already has.
                    if (pv != null)
                    {
                        var node = doc.CreateElement(GetXmlFormattedMemberName(propertyInfo));

                        // A type discovered
                        var pt = pv is Type ? typeof(Type) : pv.GetType();
                        // Type attribute only when the runtime type differs from the declared type
                        // and is not the underlying type of a Nullable<T>: an int in an int?
                        // member gets none, while a Derived in a Base member gets the aliased name
                        // of Derived.
                        if (pt != type && Nullable.GetUnderlyingType(type) != pt)
                        {
                            node.SetAttribute(TypeAttributeName, GetXmlFormattedTypeName(pt));
                        }

                        if (propertyInfo.TypeFormat == StoreTypeFormat.AssemblyQualifiedName)
                        {
                            node.SetAttribute(AssemblyAttributeName, pt.Assembly.FullName);
                        }

                        // Strategies are tried in order: single-node value, raw XML, collection,
                        // nested object; the first that succeeds decides the element's content.
                        if (StoreObjectAsKnownTypeValue(pv, node, doc, propertyInfo.SerializerType, propertyInfo.EncryptionKey))
                        {
                            ++count;
                        }
                        else if (StoreObjectAsRawXml(pv, node, doc))
                        {
                            ++count;
                        }
                        else if (StoreObjectAsCollection(pv, node, doc, out var collCount))
                        {
                            count += collCount;
                        }
                        else
                        {
                            count += StoreInternal(pv, node, doc);
                        }

                        // Elements with neither content nor attributes are dropped, e.g. for an
                        // empty string or an object with no stored members.
                        if (node.HasChildNodes || node.HasAttributes)
                        {
                            parent.AppendChild(node);
                        }
                    }
                    SerializedPropertyInfoProvider = saveInfo;
                }

                // After the members, o itself is written into parent. For a collection this adds
                // Item children next to the member elements, which is why a member may not be
                // named Item.
                if (StoreObjectAsKnownTypeValue(o, parent, doc, null, null))
                {
                    ++count;
                }
                else if (StoreObjectAsRawXml(o, parent, doc))
                {
                    ++count;
                }
                else if (StoreObjectAsCollection(o, parent, doc, out var collCount))
                {
                    count += collCount;
                }
            }
            finally
            {
                if (syncRoot != null)
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }
        finally
        {
            if (o is IStoreEventHandler eh1)
            {
                eh1.OnStoreEnd();
            }
        }

        return count;
    }
}
