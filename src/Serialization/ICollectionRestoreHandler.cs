/*
 * Collection restore hooks: they take an owning object and a collection, and they create and add
 * items identified by a string key.
 */
using System.Collections;
using JetBrains.Annotations;

namespace Lib.NetExtension.Serialization
{
   [PublicAPI]
   public interface ICollectionRestoreHandler
   {
      void Initialize(object component, ICollection collection);
      object CreateItem(string keyPropertyValue);
      void AddItem(object item, string keyPropertyValue);
   }
}
