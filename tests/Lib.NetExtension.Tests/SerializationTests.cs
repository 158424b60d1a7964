/*
 * Tests the attribute-driven XML serializer through store and restore round trips. Sample classes
 * mark members with Store and related attributes, choose members at class level, and supply
 * serializers through an attribute or the registry. They also hook store and restore events and
 * restore collection items through a handler. Each fact stores to an XmlDocument, a file or a
 * string, restores into a fresh instance, and asserts what the XML holds and which values return.
 * RestoreErrorOccurred lets a restore report bad values and carry on. The last facts cover the
 * plain XmlSerializer helpers and the typed named-collection format.
 */
using System.Collections;
using System.Globalization;
using System.Xml;
using Lib.NetExtension.Serialization;

namespace Lib.NetExtension.Tests;

public enum Shape { Circle, Square }

public class Point
{
    /// <summary>
    /// Fields and properties are stored alike once marked.
    /// </summary>
    [Store] public int X;

    [Store] public int Y { get; set; }
}

public class Point3 : Point
{
    /// <summary>
    /// Declared as Point elsewhere, a Point3 still returns with its Z because the stored element
    /// records the runtime type.
    /// </summary>
    [Store] public int Z { get; set; }
}

public class Drawing : IStoreEventHandler, IRestoreEventHandler
{
    [Store] public string Title { get; set; }
    [Store] public Shape Kind { get; set; }
    [Store] public int? Count { get; set; }
    /// <summary>
    /// Null when stored, so restoring leaves the target's existing value of 5 in place.
    /// </summary>
    [Store] public int? Missing { get; set; }
    [Store] public Point Origin { get; set; }
    [Store] public Point Anchor { get; set; }
    [Store] public object Boxed { get; set; }
    [Store] public List<Point> Points { get; set; } = [];
    [Store] public Dictionary<string, int> Weights { get; set; } = [];
    [Store] public double[] Values { get; set; }
    /// <summary>
    /// StoreDisabled wins over Store, so this name never appears in the XML.
    /// </summary>
    [Store, StoreDisabled] public string Skipped { get; set; }
    /// <summary>
    /// Stored encrypted with this key, so the plain text is absent from the XML and a member with
    /// another key does not get it back.
    /// </summary>
    [Store(EncryptionKey = "k3y")] public string Secret { get; set; }
    /// <summary>
    /// A private field stored under the name When instead of its field name.
    /// </summary>
    [Store(Name = "When")] private DateTime _when;
    public string NotStored { get; set; }

    public DateTime When { get => _when; set => _when = value; }
    public List<string> Events { get; } = [];

    /// <summary>
    /// The handlers record events so the test can check that a begin and an end surround each
    /// operation.
    /// </summary>
    public void OnStoreBegin() => Events.Add("store begin");
    public void OnStoreEnd() => Events.Add("store end");
    public void OnRestoreBegin() => Events.Add("restore begin");
    public void OnRestoreEnd() => Events.Add("restore end");
}

public class WrongKey
{
    [Store(EncryptionKey = "other")] public string Secret { get; set; }
}

/// <summary>
/// Only A and B are stored without Store on the properties; C is left at its default.
/// </summary>
[StoreProperties("A", "B")]
public class Tagged
{
    public int A { get; set; }
    public string B { get; set; }
    public int C { get; set; }
}

/// <summary>
/// With ImplicitStore on the base, its private marked field round-trips for the derived Visible
/// too.
/// </summary>
[ImplicitStore]
public class HiddenBase
{
    [Store] private int _hidden;

    public int Hidden { get => _hidden; set => _hidden = value; }
}

public class Visible : HiddenBase
{
    [Store] public int Own { get; set; }
}

[ObjectSerializer(typeof(TemperatureSerializer))]
public class Temperature
{
    public double Degrees { get; set; }
}

/// <summary>
/// Uses invariant culture and a C suffix both ways, so the text does not depend on the current
/// culture.
/// </summary>
public class TemperatureSerializer : PlainTextObjectSerializer<Temperature>
{
    protected override Temperature OnRestore(string text) => new() { Degrees = double.Parse(text.TrimEnd('C'), CultureInfo.InvariantCulture) };

    protected override string OnStore(Temperature value) => value.Degrees.ToString(CultureInfo.InvariantCulture) + "C";
}

[ObjectSerializer(typeof(SpanSerializer))]
public class Span
{
    public int From { get; set; }
    public int To { get; set; }
}

public class SpanSerializer : XmlObjectSerializer<Span>
{
    /// <summary>
    /// The element from OnStore ends up nested inside the property's own element; restore reads
    /// from and to off the node it is given.
    /// </summary>
    protected override Span OnRestore(XmlNode node) => new() { From = int.Parse(node.Attributes["from"].Value), To = int.Parse(node.Attributes["to"].Value) };

    protected override XmlNode OnStore(Span value)
    {
        var element = new XmlDocument().CreateElement("Span");
        element.SetAttribute("from", value.From.ToString());
        element.SetAttribute("to", value.To.ToString());
        return element;
    }
}

/// <summary>
/// Has no serializer attribute; a test registers one for it at run time.
/// </summary>
public class Coordinates
{
    public int Lat { get; set; }
    public int Lon { get; set; }
}

public class Custom
{
    [Store] public Temperature Temperature { get; set; }
    [Store] public Span Span { get; set; }
    [Store] public Coordinates Coordinates { get; set; }
}

public class Counted
{
    private string _name;

    public int Sets { get; private set; }

    /// <summary>
    /// When the stored value equals the current one, restore does not call the setter.
    /// </summary>
    [Store(OptimizeEqualValueRestore = true)]
    public string Name { get => _name; set { _name = value; Sets++; } }
}

public class Part
{
    [Store] public string Name { get; set; }
    [Store] public int Quantity { get; set; }
}

public class PartsByName : ICollectionRestoreHandler
{
    /// <summary>
    /// Static, so it keeps growing across test runs in one process.
    /// </summary>
    public static List<string> Keys { get; } = [];
    private IList _parts;

    /// <summary>
    /// Machine.Parts has no setter, so items must be added to the list passed in here.
    /// </summary>
    public void Initialize(object component, ICollection collection) => _parts = (IList)collection;

    /// <summary>
    /// The key is not needed here, because the serializer then restores the new Part's stored
    /// members.
    /// </summary>
    public object CreateItem(string keyPropertyValue) => new Part();

    public void AddItem(object item, string keyPropertyValue)
    {
        Keys.Add(keyPropertyValue);
        _parts.Add(item);
    }
}

public class Machine
{
    /// <summary>
    /// PartsByName creates and adds the items, keyed by each item's Name value.
    /// </summary>
    [Store(CollectionRestoreHandlerType = typeof(PartsByName), CollectionRestoreHandlerItemKeyProperty = "Name")]
    public List<Part> Parts { get; } = [];
}

public class Leaf
{
    [Store] public string Name { get; set; }
    public int Extra { get; set; }
}

public class Bag
{
    public string Name { get; set; }
    public int ReadOnly => 1;
    [StoreDisabled] public int Off { get; set; }
    /// <summary>
    /// Items are stored one by one, and Leaf's own Store attributes still apply inside them, so
    /// Extra is left out.
    /// </summary>
    public ICollection<Leaf> Leaves { get; set; } = new List<Leaf>();
}

public class Plain
{
    public string Name { get; set; }
    public int Age { get; set; }
}

public class SerializationTests
{
    /// <summary>
    /// Stores under a root named Root and restores into a new T, passing the same provider and
    /// aliases to both sides.
    /// </summary>
    private static T RoundTrip<T>(T value, ISerializedPropertyInfoProvider provider = null, params KeyValuePair<string, Type>[] aliases) where T : new()
    {
        var document = Serializer.Store(value, "Root", provider, aliases);
        var restored = new T();
        Serializer.Restore(restored, document, "Root", provider, aliases);
        return restored;
    }

    [Fact]
    public void StoreAndRestoreAnObjectTree()
    {
        var drawing = new Drawing
        {
            Title = "plan", Kind = Shape.Square, Count = 3, Origin = new Point { X = 1, Y = 2 }, Anchor = new Point3 { X = 4, Z = 6 },
            Boxed = 42, Points = [new Point { X = 7 }, new Point3 { Z = 8 }], Weights = { ["a"] = 1, ["b"] = 2 }, Values = [1.5, 2.5],
            Skipped = "no", Secret = "s3cret", NotStored = "no", When = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc),
        };
        var document = Serializer.Store(drawing, "Drawing", out bool elementsAdded);
        var xml = document.OuterXml;
        Assert.True(elementsAdded);
        Assert.Equal(["store begin", "store end"], drawing.Events);
        Assert.DoesNotContain("s3cret", xml);
        Assert.DoesNotContain("Skipped", xml);
        Assert.DoesNotContain("NotStored", xml);
        // A value in an object-typed member carries its type name so it comes back as int.
        Assert.Contains("<Boxed Type=\"int\">42</Boxed>", xml);

        // Missing starts at 5 to show that a null-stored member is left untouched.
        var restored = new Drawing { Missing = 5 };
        Serializer.Restore(restored, document, "Drawing");
        Assert.Equal(["restore begin", "restore end"], restored.Events);
        Assert.Equal(("plan", Shape.Square, 3, 5), (restored.Title, restored.Kind, restored.Count, restored.Missing));
        Assert.Equal((1, 2), (restored.Origin.X, restored.Origin.Y));
        var anchor = Assert.IsType<Point3>(restored.Anchor);
        Assert.Equal((4, 6), (anchor.X, anchor.Z));
        Assert.Equal(42, restored.Boxed);
        Assert.Equal(7, restored.Points[0].X);
        Assert.Equal(8, Assert.IsType<Point3>(restored.Points[1]).Z);
        Assert.Equal(drawing.Weights, restored.Weights);
        Assert.Equal([1.5, 2.5], restored.Values);
        Assert.Null(restored.Skipped);
        Assert.Equal("s3cret", restored.Secret);
        Assert.Equal(drawing.When, restored.When);

        var wrongKey = new WrongKey();
        var tree = new XmlSerializationTree<object>();
        // The handler only absorbs restore errors, such as one from the mismatched key.
        tree.RestoreErrorOccurred += (_, _) => { };
        // The tree restores from the element itself rather than a document and root name.
        tree.Restore(wrongKey, document["Drawing"]);
        Assert.NotEqual("s3cret", wrongKey.Secret);
    }

    [Fact]
    public void AWrongValueIsReportedAndTheRestIsStillRestored()
    {
        var document = new XmlDocument();
        document.LoadXml("<Root><Count>abc</Count><Kind>Nope</Kind><Title>t</Title></Root>");
        var errors = new List<Exception>();
        var tree = new XmlSerializationTree<object>();
        tree.RestoreErrorOccurred += (sender, e) => errors.Add(e);
        var drawing = new Drawing();
        tree.Restore(drawing, document.DocumentElement);

        // abc for Count and Nope for Kind each raise one error; Title is still restored and Count
        // stays null.
        Assert.Equal(2, errors.Count);
        Assert.Equal(("t", null), (drawing.Title, drawing.Count));
    }

    [Fact]
    public void ClassLevelAttributesChooseTheMembers()
    {
        var tagged = RoundTrip(new Tagged { A = 1, B = "b", C = 3 });
        Assert.Equal((1, "b", 0), (tagged.A, tagged.B, tagged.C));

        var visible = RoundTrip(new Visible { Own = 1, Hidden = 2 });
        Assert.Equal((1, 2), (visible.Own, visible.Hidden));
    }

    [Fact]
    public void CustomSerializersFromAttributesAndTheRegistryAreUsed()
    {
        // Registers a delegate serializer that writes Lat;Lon and splits it back. The registry is
        // static, so this stays in place for later tests.
        SerializerRegistry.RegisterSerializer<Coordinates>(new DelegateSerializer<Coordinates>(
            c => $"{c.Lat};{c.Lon}",
            s => new Coordinates { Lat = int.Parse(s.Split(';')[0]), Lon = int.Parse(s.Split(';')[1]) }));
        var custom = new Custom { Temperature = new Temperature { Degrees = 21.5 }, Span = new Span { From = 1, To = 9 }, Coordinates = new Coordinates { Lat = 50, Lon = 30 } };

        var xml = Serializer.Store(custom, "Root").OuterXml;
        Assert.Contains("<Temperature>21.5C</Temperature>", xml);
        Assert.Contains("<Span><Span from=\"1\" to=\"9\" /></Span>", xml);
        Assert.Contains("<Coordinates>50;30</Coordinates>", xml);

        var restored = RoundTrip(custom);
        Assert.Equal(21.5, restored.Temperature.Degrees);
        Assert.Equal((1, 9), (restored.Span.From, restored.Span.To));
        Assert.Equal((50, 30), (restored.Coordinates.Lat, restored.Coordinates.Lon));
    }

    [Fact]
    public void EqualValuesAreNotSetAgainWhenOptimized()
    {
        var document = Serializer.Store(new Counted { Name = "a" }, "Root");
        var same = new Counted { Name = "a" };
        Serializer.Restore(same, document, "Root");
        // Restoring a over a skips the setter, leaving Sets at 1 from the initializer; over b it
        // runs once more, giving 2.
        Assert.Equal(1, same.Sets);

        var other = new Counted { Name = "b" };
        Serializer.Restore(other, document, "Root");
        Assert.Equal(("a", 2), (other.Name, other.Sets));
    }

    [Fact]
    public void ACollectionRestoreHandlerCreatesTheItemsByKey()
    {
        var machine = new Machine { Parts = { new Part { Name = "bolt", Quantity = 4 }, new Part { Name = "nut", Quantity = 2 } } };
        var restored = RoundTrip(machine);
        Assert.Equal([("bolt", 4), ("nut", 2)], restored.Parts.Select(x => (x.Name, x.Quantity)));
        // Keys is shared with other runs, so only membership is checked.
        Assert.Contains("nut", PartsByName.Keys);
    }

    [Fact]
    public void AllPublicProviderStoresPublicPropertiesAndCollectionItemsByDefault()
    {
        var bag = new Bag { Name = "n", Off = 3, Leaves = [new Leaf { Name = "l", Extra = 5 }] };
        var xml = Serializer.Store(bag, "Root", new SerializedPropertyInfoProviderAllPublic()).OuterXml;
        Assert.Contains("<Name>n</Name>", xml);
        // ReadOnly has no setter and Off is StoreDisabled, so neither is stored.
        Assert.DoesNotContain("ReadOnly", xml);
        Assert.DoesNotContain("Off", xml);
        Assert.DoesNotContain("Extra", xml);

        var restored = RoundTrip(bag, new SerializedPropertyInfoProviderAllPublic());
        Assert.Equal(("n", 0), (restored.Name, restored.Off));
        Assert.Equal(("l", 0), (restored.Leaves.Single().Name, restored.Leaves.Single().Extra));
    }

    [Fact]
    public void TypeAliasesNameStoredTypes()
    {
        var drawing = new Drawing { Anchor = new Point3 { Z = 3 } };
        KeyValuePair<string, Type> alias = new("p3", typeof(Point3));
        // The alias replaces the type name in the Type attribute and has to be given again on
        // restore.
        Assert.Contains("<Anchor Type=\"p3\">", Serializer.Store(drawing, "Root", typeAliases: [alias]).OuterXml);
        Assert.Equal(3, Assert.IsType<Point3>(RoundTrip(drawing, null, alias).Anchor).Z);
    }

    [Fact]
    public void StoreToAFileAndRestoreFromIt()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var nested = Path.Combine(folder, "sub", "tree.xml");
        var bare = $"tree-{Guid.NewGuid():N}.xml";
        try
        {
            // The nested path has folders that do not exist yet, and the bare name is relative to
            // the working directory; Store handles both.
            Serializer.Store(new Tagged { A = 5 }, nested, "Root");
            Serializer.Store(new Tagged { A = 6 }, bare, "Root");
            var fromNested = new Tagged();
            Serializer.Restore(fromNested, nested, "Root");
            var fromBare = new Tagged();
            Serializer.Restore(fromBare, bare, "Root");
            Assert.Equal((5, 6), (fromNested.A, fromBare.A));
        }
        finally
        {
            File.Delete(bare);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void StoreReportsWhetherAnythingWasWritten()
    {
        var document = new XmlDocument();
        var root = document.AppendChild(document.CreateElement("Root"));
        // Plain has no stored members, so nothing is written and false is returned.
        Assert.False(Serializer.Store(new Plain(), root, document));
        Assert.True(Serializer.Store(new Point { X = 1 }, root, document));
        // This overload hands back the root element it created.
        Serializer.Store(new Point(), "Root", out XmlNode node);
        Assert.Equal("Root", node.Name);
    }

    [Fact]
    public void XmlSerializerHelpersRoundTrip()
    {
        var text = Serializer.Serialize(new Plain { Name = "a", Age = 3 });
        var plain = Serializer.Deserialize<Plain>(text);
        Assert.Equal(("a", 3), (plain.Name, plain.Age));
        Assert.Equal("a", ((Plain)Serializer.Deserialize(text, typeof(Plain))).Name);

        var file = Path.GetTempFileName();
        try
        {
            Serializer.SerializeToFile(new Plain { Name = "f" }, file);
            Assert.Equal("f", Serializer.DeserializeFromFile<Plain>(file).Name);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void NamedCollectionsKeepTheirValueTypes()
    {
        // Each value's type is recorded, so it returns as int, string or enum, while the null
        // value returns as an empty string.
        var text = Serializer.SerializeNamedCollection([new("n", 5), new("s", "x"), new("e", Shape.Square), new("nothing", null)]);
        var values = Serializer.DeserializeNamedCollection(text);
        Assert.Equal(5, values["n"]);
        Assert.Equal("x", values["s"]);
        Assert.Equal(Shape.Square, values["e"]);
        Assert.Equal("", values["nothing"]);

        var container = new Dictionary<string, object>();
        // Only c is kept: a names an unknown type and b's text is not a valid Int32.
        Serializer.DeserializeNamedCollection("<root><a Type=\"No.Such.Type\">1</a><b Type=\"System.Int32\">bad</b><c>2</c></root>", container);
        Assert.Equal(["c"], container.Keys);
        // Null text adds nothing and leaves the existing entry.
        Serializer.DeserializeNamedCollection(null, container);
        Assert.Single(container);
    }
}
