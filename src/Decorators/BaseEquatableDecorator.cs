/*
 * Root of the decorator hierarchy. A derived TDecorator wraps a non-null InnerValue and gets
 * equality, hashing and an implicit conversion that are all defined by that inner value, plus a
 * typed deep Clone. Nested converter bases let a derived type plug into TypeDescriptor: strings
 * are parsed by the derived type, and other inputs go through ConvertHelper.ChangeType.
 * FormatCulture is set only at initialization.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Lib.NetExtension.Extensions;
using Lib.NetExtension.Helpers;
using ResourcesService = Lib.NetExtension.Properties.Resources;

namespace Lib.NetExtension.Decorators
{
   /// <summary>
   /// Decorator for equatable types
   /// </summary>
   /// <typeparam name="TDecorator"> Concrete decorator type </typeparam>
   /// <typeparam name="TInnerValue"> Inner value type </typeparam>
   public abstract class BaseEquatableDecorator<TDecorator, TInnerValue> : IEquatable<TDecorator>, ICloneable
      where TDecorator : BaseEquatableDecorator<TDecorator, TInnerValue>
   {
      #region Protected type converter classes/methods

      /// <summary>
      /// Mutable carrier for a parsed inner value. The parameterless constructor is required by the
      /// new() constraint on BaseTypeConverter.
      /// </summary>
      protected class TypeConverterParseResult
      {
         public TypeConverterParseResult()
         {
         }

         public TypeConverterParseResult(TInnerValue value)
         {
            Value = value;
         }

         public TInnerValue Value { get; set; }
      }

      protected abstract class BaseTypeConverter<TParseResult> : TypeConverter
         where TParseResult : TypeConverterParseResult, new()
      {
         protected abstract TDecorator CreateDecoratorFromParseResult(TParseResult parseResult);

         protected abstract TParseResult Parse(string s, CultureInfo culture);

         public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
         {
            // Asks the inner type's registered converter first, so a decorator accepts every
            // source type its inner value accepts. Only otherwise does it defer to TypeConverter's
            // default.
            var c = TypeDescriptor.GetConverter(typeof(TInnerValue));
            var innerTypeCanConvert = c.CanConvertFrom(sourceType);
            if (innerTypeCanConvert)
               return innerTypeCanConvert;
            return base.CanConvertFrom(context, sourceType);
         }

         public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
         {
            // Only a string with a non-null culture goes to the derived Parse. Anything else,
            // including a string with a null culture, becomes a TParseResult whose Value comes
            // from ConvertHelper.ChangeType. Both paths end in CreateDecoratorFromParseResult.
            var parseResult = value is string s && culture != null ?
               Parse(s, culture)
                            : new TParseResult { Value = ConvertHelper.ChangeType<TInnerValue>(value, culture) };
            return CreateDecoratorFromParseResult(parseResult);
         }
      }

      /// <summary>
      /// Non-generic shortcut for converters that need nothing beyond the parsed value.
      /// </summary>
      protected abstract class BaseTypeConverter : BaseTypeConverter<TypeConverterParseResult>
      {
      }

      #endregion

      #region Abstract members

      protected abstract TInnerValue InnerValue { [return: NotNull] get; }

      /// <summary>
      /// Deep copy.
      /// </summary>
      /// <returns> A copy of decorator </returns>
      public abstract TDecorator Clone();

      #endregion

      #region Implicit conversion

      /// <summary>
      /// Reads InnerValue directly, so the operand must not be null.
      /// </summary>
      public static implicit operator TInnerValue(BaseEquatableDecorator<TDecorator, TInnerValue> x)
      {
         return x.InnerValue;
      }

      #endregion

      #region Implementation of ICloneable

      object ICloneable.Clone()
      {
         return Clone().AssertNoNull();
      }

      #endregion

      #region Implementation of IEquatable<TBase>

      /// <summary>
      /// A null decorator never equals an instance; otherwise only the inner values are compared.
      /// </summary>
      public virtual bool Equals(TDecorator other)
      {
         if (other is null)
            return false;
         return Equals(other.InnerValue);
      }

      public virtual bool Equals(TInnerValue other)
      {
         return InnerValue.Equals(other);
      }

      #endregion

      #region Overrides of Object

      public override bool Equals(object obj)
      {
         if (ReferenceEquals(this, obj))
            return true;
         // TInnerValue is tested before TDecorator, so a raw inner value counts as equal: a
         // decorator over 5 Equals a boxed 5.
         return obj switch
         {
            TInnerValue v => Equals(v),
            TDecorator d => Equals(d),
            _ => false
         };
      }

      /// <summary>
      /// Hashes the inner value alone, so decorators that are equal through their inner values
      /// share a hash code.
      /// </summary>
      public override int GetHashCode()
      {
         return InnerValue.GetHashCode();
      }

      #endregion

      public CultureInfo FormatCulture { get; init; }

      public CultureInfo GetFormatCulture()
      {
         // CurrentCulture is read at each call, so an unset FormatCulture follows culture changes
         // made after construction.
         return FormatCulture ?? CultureInfo.CurrentCulture;
      }

      #region Equality operators

      protected static bool EqualityOperator(BaseEquatableDecorator<TDecorator, TInnerValue> left, TDecorator right)
      {
         if (left is null)
            return right is null;
         else
            return left.Equals(right);
      }

      protected static bool EqualityOperator(BaseEquatableDecorator<TDecorator, TInnerValue> left, TInnerValue right)
      {
         // For a value-type TInnerValue, right == null is false, so a null decorator never equals
         // a raw value.
         if (left is null)
            return right == null;
         else
            return left.Equals(right);
      }

      public static bool operator ==(BaseEquatableDecorator<TDecorator, TInnerValue> left, TDecorator right)
      {
         return EqualityOperator(left, right);
      }

      public static bool operator !=(BaseEquatableDecorator<TDecorator, TInnerValue> left, TDecorator right)
      {
         return !EqualityOperator(left, right);
      }

      #endregion
   }
}
