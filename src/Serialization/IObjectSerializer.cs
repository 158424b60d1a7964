/*
 * Pairs Store, which turns an object into ObjectSerializerData, with Restore.
 */
namespace Lib.NetExtension.Serialization
{
   public interface IObjectSerializer
   {
      object Restore(ObjectSerializerData data);
      ObjectSerializerData Store(object value);
   }
}
