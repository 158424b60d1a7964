/*
 * Implements CompareTo(TInnerValue) through the inner value's IComparable<TInnerValue> when it has
 * one, and otherwise through its non-generic CompareTo(object). An inner int 3 compared against 5
 * takes the typed path and gives a negative result.
 */
using System;
using Lib.NetExtension.Helpers;

namespace Lib.NetExtension.Decorators
{
   public abstract class BaseComparableDecorator<TDecorator, TInnerValue> : BaseComparableDecoratorCore<TDecorator, TInnerValue>
      where TDecorator : BaseComparableDecorator<TDecorator, TInnerValue>
      where TInnerValue : IComparable 
   {
      public override int CompareTo(TInnerValue other)
      {
         if (InnerValue is IComparable<TInnerValue> comparable)
            return comparable.CompareTo(other);
         return InnerValue.CompareTo(other);
      }
   }
}
