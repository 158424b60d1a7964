/*
 * Untyped view of an enum-keyed value store, with its keys, an indexer, a value type and a reset.
 */
using System;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc
{
   [PublicAPI]
   public interface IEnumeratedArray
   {
      Enum[] GetKeys();
      object this[Enum aKey] { get; set; }
      void ResetToDefaults();
      Type ValueType { get; }
   }
}
