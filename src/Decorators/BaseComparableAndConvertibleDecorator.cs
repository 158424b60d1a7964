/*
 * Decorator base for inner values that are both IComparable and IConvertible. It sends comparison
 * straight to the inner value's non-generic IComparable. Each IConvertible member passes the same
 * arguments on to InnerValue, so conversion results and exceptions are exactly those of the inner
 * value.
 */
using System;
using Lib.NetExtension.Helpers;

namespace Lib.NetExtension.Decorators
{
    public abstract class BaseComparableAndConvertibleDecorator<TDecorator, TInnerValue> : BaseComparableDecorator<TDecorator, TInnerValue>, IConvertible
       where TDecorator : BaseComparableDecorator<TDecorator, TInnerValue>
       where TInnerValue : IComparable, IConvertible
    {
        #region Overrides of BaseComparableDecorator<TDecorator,TInnerValue>
        /// <summary>
        /// The constraints expose only the non-generic IComparable, so other is boxed and passed to
        /// CompareTo(object), bypassing the IComparable&lt;TInnerValue&gt; check in
        /// BaseComparableDecorator.
        /// </summary>
        public override int CompareTo(TInnerValue other)
        {
            return InnerValue.CompareTo(other);
        }
        #endregion

        #region Implementation of IConvertible
        public TypeCode GetTypeCode()
        {
            return InnerValue.GetTypeCode();
        }

        public bool ToBoolean(IFormatProvider provider)
        {
            return InnerValue.ToBoolean(provider);
        }

        public char ToChar(IFormatProvider provider)
        {
            return InnerValue.ToChar(provider);
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            return InnerValue.ToSByte(provider);
        }

        /// <summary>
        /// Range errors come from the inner value: an inner int of 300 throws OverflowException
        /// here, while 200 returns 200.
        /// </summary>
        public byte ToByte(IFormatProvider provider)
        {
            return InnerValue.ToByte(provider);
        }

        public short ToInt16(IFormatProvider provider)
        {
            return InnerValue.ToInt16(provider);
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            return InnerValue.ToUInt16(provider);
        }

        public int ToInt32(IFormatProvider provider)
        {
            return InnerValue.ToInt32(provider);
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return InnerValue.ToUInt32(provider);
        }

        public long ToInt64(IFormatProvider provider)
        {
            return InnerValue.ToInt64(provider);
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return InnerValue.ToUInt64(provider);
        }

        public float ToSingle(IFormatProvider provider)
        {
            return InnerValue.ToSingle(provider);
        }

        public double ToDouble(IFormatProvider provider)
        {
            return InnerValue.ToDouble(provider);
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return InnerValue.ToDecimal(provider);
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            return InnerValue.ToDateTime(provider);
        }

        /// <summary>
        /// On a type parameter this call binds to IConvertible.ToString(IFormatProvider).
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return InnerValue.ToString(provider);
        }

        /// <summary>
        /// Conversion to arbitrary types is left entirely to the inner value's IConvertible.ToType.
        /// </summary>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            return InnerValue.ToType(conversionType, provider);
        }
        #endregion
    }
}
