/*
 * Shared Order and Name shape of both category attributes.
 */
namespace Lib.NetExtension.Attributes
{
   public interface ICategoryInfoAttribute
   {
      short Order { get; }
      string Name { get; }
   }
}
