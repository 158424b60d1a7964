/*
 * Lists the SerializedPropertyInfo entries for a given type.
 */
using System;
using System.Collections.Generic;

namespace Lib.NetExtension.Serialization
{
   public interface ISerializedPropertyInfoProvider
   {
      IEnumerable<SerializedPropertyInfo> GetMembers(Type t);
   }
}
