/*
 * Begin and end callbacks around a store.
 */
namespace Lib.NetExtension.Serialization
{
   public interface IStoreEventHandler
   {
      void OnStoreBegin();
      void OnStoreEnd();
   }
}
