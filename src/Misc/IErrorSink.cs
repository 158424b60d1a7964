/*
 * Receives error messages one string at a time.
 */
namespace Lib.NetExtension.Misc
{
   public interface IErrorSink
   {
      void Add(string error);
   }
}
