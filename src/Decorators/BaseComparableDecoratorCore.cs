/*
 * Adds ordering on top of BaseEquatableDecorator. Derived types supply only
 * CompareTo(TInnerValue), and every other comparison path reduces to it, whether it starts from an
 * object, another decorator or an operator. Operators come in pairs, taking either a decorator or
 * a raw inner value on the right, and all of them treat a null decorator as smaller than any
 * non-null one. Equality stays on the base class's inner-value equality.
 */
using System;
using Lib.NetExtension.Helpers;
using ResourcesService = Lib.NetExtension.Properties.Resources;

namespace Lib.NetExtension.Decorators
{
   public abstract class BaseComparableDecoratorCore<TDecorator, TInnerValue> : BaseEquatableDecorator<TDecorator, TInnerValue>, IComparable, IComparable<TDecorator>
      where TDecorator : BaseComparableDecoratorCore<TDecorator, TInnerValue>
   {
      #region Abstract members

      public abstract int CompareTo(TInnerValue other);

      #endregion

      #region Implementation of IComparable

      /// <summary>
      /// Accepts decorators first and raw inner values second. Any other runtime type throws
      /// ArgumentException with a resource message naming the argument's type and both generic
      /// types.
      /// </summary>
      public int CompareTo(object obj)
      {
         ArgumentValidation.NotNull(obj, nameof(obj));
         if (obj is TDecorator decorator)
            return CompareTo(decorator);
         if (obj is TInnerValue value)
            return CompareTo(value);
         throw new ArgumentException(string.Format(ResourcesService.BaseComparableDecoratorCore_CompareTo_Type_is_not_supported_for_comparison,
                                                   obj.GetType(), typeof(TDecorator), typeof(TInnerValue)));
      }

      #endregion

      #region Implementation of IComparable<TBase>

      public int CompareTo(TDecorator other)
      {
         // Every instance sorts after null, so x.CompareTo((TDecorator)null) is 1, and > and >=
         // return true for a null right side.
         if (other is null)
            return 1;

         return CompareTo(other.InnerValue);
      }

      #endregion

      #region Comparison operators

      public static bool operator <(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TDecorator right)
      {
         return LessThanOperator(left, right);
      }

      /// <summary>
      /// Null rules for all these operators: with a null left side, &lt; holds only for a non-null
      /// right, &lt;= always holds, &gt; never holds, and &gt;= holds only for a null right. Null
      /// is therefore the smallest value. The helpers are protected, so derived operators can reuse
      /// the same rules.
      /// </summary>
      protected static bool LessThanOperator(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TDecorator right)
      {
         return left is null ? right is not null : left.CompareTo(right) < 0;
      }

      public static bool operator <(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TInnerValue right)
      {
         // right != null is always true for a value-type TInnerValue, so a null decorator is less
         // than any inner value, 0 included.
         return left is null ? right != null : left.CompareTo(right) < 0;
      }

      public static bool operator <=(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TDecorator right)
      {
         return LessThanOrEqualOperator(left, right);
      }

      protected static bool LessThanOrEqualOperator(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TDecorator right)
      {
         return left is null || left.CompareTo(right) <= 0;
      }

      public static bool operator <=(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TInnerValue right)
      {
         return left is null || left.CompareTo(right) <= 0;
      }

      public static bool operator >(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TDecorator right)
      {
         return GreaterThanOperator(left, right);
      }

      protected static bool GreaterThanOperator(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TDecorator right)
      {
         return left is not null && left.CompareTo(right) > 0;
      }

      public static bool operator >(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TInnerValue right)
      {
         return left is not null && left.CompareTo(right) > 0;
      }

      public static bool operator >=(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TDecorator right)
      {
         return GreaterThanOrEqualOperator(left, right);
      }

      protected static bool GreaterThanOrEqualOperator(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TDecorator right)
      {
         return left is null ? right is null : left.CompareTo(right) >= 0;
      }

      public static bool operator >=(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TInnerValue right)
      {
         // For a value-type TInnerValue, right == null is false, so a null decorator is never >= a
         // raw inner value.
         return left is null ? right == null : left.CompareTo(right) >= 0;
      }

      #endregion

      #region Equality operators

      /// <summary>
      /// Both overloads delegate to BaseEquatableDecorator.EqualityOperator, so == here means
      /// inner-value equality, not CompareTo returning 0.
      /// </summary>
      public static bool operator ==(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TDecorator right)
      {
         return EqualityOperator(left, right);
      }

      public static bool operator ==(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TInnerValue right)
      {
         return EqualityOperator(left, right);
      }

      public static bool operator !=(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TDecorator right)
      {
         return !EqualityOperator(left, right);
      }

      public static bool operator !=(BaseComparableDecoratorCore<TDecorator, TInnerValue> left, TInnerValue right)
      {
         return !EqualityOperator(left, right);
      }

      #endregion

      #region Overrides of BaseEquatableDecorator<TBase,TInnerMeasure>

      /// <summary>
      /// These overrides only forward to the base, which keeps equality and hashing on InnerValue
      /// alongside the operators declared here.
      /// </summary>
      public override bool Equals(object obj)
      {
         return base.Equals(obj);
      }

      public override int GetHashCode()
      {
         return base.GetHashCode();
      }

      #endregion
   }
}
