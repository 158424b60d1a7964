/*
 * Base for serializers that keep values as plain text: subclasses supply OnRestore and OnStore,
 * and both the typed methods and the explicit IObjectSerializer members route through them.
 */
namespace Lib.NetExtension.Serialization
{
  public abstract class PlainTextObjectSerializer<T>:IObjectSerializer
  {
    protected abstract T OnRestore(string text);

    protected abstract string OnStore(T value);

    public T Restore(string plainText)
    {
      return OnRestore(plainText);
    }
    object IObjectSerializer.Restore(ObjectSerializerData data)
    {
      return OnRestore(data.PlainText);
    }

    public string Store(T value)
    {
      return OnStore(value);
    }
    ObjectSerializerData IObjectSerializer.Store(object value)
    {
      return new ObjectSerializerData(OnStore((T)value));
    }
  }
}
