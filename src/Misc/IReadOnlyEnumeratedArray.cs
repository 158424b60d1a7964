using System.Collections.Generic;

namespace Lib.NetExtension.Misc
{
   /// <summary>
   /// Array of values with enumeration as a key
   /// </summary>
   /// <typeparam name="TEnum">Enumeration type</typeparam>
   /// <typeparam name="TValue">Item value type</typeparam>
   public interface IReadOnlyEnumeratedArray<TEnum, TValue> : IEnumerable<KeyValuePair<TEnum, TValue>> where TEnum : System.Enum
   {
      /// <summary>
      /// Returns the value of element that stored with the specified key
      /// </summary>
      TValue this[TEnum aKey] { get; }
   }
}
