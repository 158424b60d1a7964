/*
 * Adapts two delegates to IObjectSerializer, turning a T into plain text on store and plain text
 * back into a T on restore.
 */
using System;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Serialization
{
  public sealed class DelegateSerializer<T>:IObjectSerializer where T:new()
  {
    private readonly Func<string,T> _restoreFunc;

    private readonly Func<T,string> _storeFunc;

    public DelegateSerializer(Func<T,string> storeFunc, Func<string,T> restoreFunc)
    {
      _restoreFunc = restoreFunc;
      _storeFunc = storeFunc;
    }

    public object Restore(ObjectSerializerData data)
    {
      // Null or empty text gives new T() without calling the restore function.
      if(data.PlainText.IsNullOrEmpty())
        return new T();
      return _restoreFunc(data.PlainText);
    }

    public ObjectSerializerData Store(object value) => new(_storeFunc((T) value));
  }
}
