/*
 * Begin and end callbacks around a restore.
 */
namespace Lib.NetExtension.Serialization
{
   public interface IRestoreEventHandler
   {
      void OnRestoreBegin();
      void OnRestoreEnd();
   }
}
