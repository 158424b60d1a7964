using JetBrains.Annotations;

namespace Lib.NetExtension.Serialization;

[PublicAPI]
public static class SerializerRegistry
{
    /// <summary>
    /// A plain Dictionary with no locking, so registration must not race with lookups from other
    /// threads.
    /// </summary>
    static readonly Dictionary<Type, IObjectSerializer> _serializers = new Dictionary<Type, IObjectSerializer>();

    /// <summary>
    /// Dictionary.Add throws if the type already has a serializer; each type may be registered only
    /// once.
    /// </summary>
    public static void RegisterSerializer<T>(IObjectSerializer serializer) => _serializers.Add(typeof(T), serializer);

    static void RegisterSerializer<T>(DelegateSerializer<T> serializer) where T : new() => _serializers.Add(typeof(T), serializer);

    /// <summary>
    /// Find serializer, which can store type.
    /// </summary>
    /// <param name="type">Type.</param>
    /// <returns>Serializer which suitable for the specified type, if found; otherwise, null.</returns>
    public static IObjectSerializer FindSerializer(Type type) => 
        _serializers.TryGetValue(type, out var serializer) ? serializer : null;
}
