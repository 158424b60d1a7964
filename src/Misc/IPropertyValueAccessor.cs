/*
 * Three-level accessor hierarchy for one property. The untyped base has get and set availability
 * flags, the next level adds overloads taking a typed object, and the last adds overloads with a
 * typed value too. Each level adds same-named GetValue and SetValue overloads rather than
 * replacing them.
 */
using System.Reflection;
using JetBrains.Annotations;

namespace Lib.NetExtension.Misc
{
   [PublicAPI]
   public interface IPropertyValueAccessor
   {
      PropertyInfo SourcePropertyInfo { get; }
      bool IsGetAvailable { get; }
      object GetValue(object obj);
      bool IsSetAvailable { get; }
      void SetValue(object obj, object value);
   }

   [PublicAPI]
   public interface IPropertyValueAccessor<in TObject> : IPropertyValueAccessor
   {
      object GetValue(TObject obj);
      void SetValue(TObject obj, object value);
   }

   [PublicAPI]
   public interface IPropertyValueAccessor<in TObject, TValue> : IPropertyValueAccessor<TObject>
   {
      TValue GetValue(TObject obj);
      void SetValue(TObject obj, TValue value);
   }
}
