/*
 * Exposes an object for callers to lock on.
 */
namespace Lib.NetExtension.Misc
{
   public interface ILockable
   {
      object SyncRoot { get; }
   }
}
