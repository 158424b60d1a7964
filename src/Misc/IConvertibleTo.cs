/*
 * Exposes one converted value, with T covariant.
 */
namespace Lib.NetExtension.Misc
{
   public interface IConvertibleTo<out T>
   {
      T ConvertedValue { get; }
   }
}
