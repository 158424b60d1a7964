using Lib.NetExtension.Misc.Params;
using Lib.NetExtension.Serialization;

// Store an object's [Store] members to XML and read them back into a new object.
var settings = new Settings { Name = "main window", Width = 640, Tags = ["a", "b"] };
var document = Serializer.Store(settings, "Settings");
Console.WriteLine(document.OuterXml);

var restored = new Settings();
Serializer.Restore(restored, document, "Settings");
Console.WriteLine($"Restored: {restored.Name}, {restored.Width}, [{string.Join(", ", restored.Tags)}]");

// Named parameters to text and back; '=' and ';' inside keys and values survive.
var parameters = new NamedParameters { ["user"] = "x=y;z", ["retries"] = 3 };
var text = parameters.SerializeToString();
var read = NamedParameters.DeserializeFromString(text);
Console.WriteLine($"{text} -> user={read.GetString("user")}, retries={read.GetInt("retries")}");

public class Settings
{
    [Store] public string Name { get; set; }
    [Store] public int Width { get; set; }
    [Store] public List<string> Tags { get; set; } = [];
}
