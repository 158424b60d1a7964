/*
 * Immutable value that pairs a width number with a unit, Pixel by default. It has value equality
 * over both parts and offers IsAbsolute, IsAuto and IsStar checks on the unit.
 * default(ColumnWidth) has Unit Auto and Value 0, because Auto is the enum's zero member.
 */
using System;

namespace Lib.NetExtension.Attributes
{
    public readonly struct ColumnWidth : IEquatable<ColumnWidth>
    {
        public double Value { get; }
        public ColumnWidthUnit Unit { get; }

        public ColumnWidth(double value, ColumnWidthUnit unit = ColumnWidthUnit.Pixel)
        {
            // Auto widths drop the number, so new ColumnWidth(120, Auto) and new ColumnWidth(5,
            // Auto) both store 0 and compare equal.
            Value =  unit == ColumnWidthUnit.Auto ? 0 : value;
            Unit = unit;
        }

        #region Overrides of Object
        public bool Equals(ColumnWidth other)
        {
            return Value.Equals(other.Value) && Unit == other.Unit;
        }

        public override bool Equals(object obj)
        {
            return obj is ColumnWidth other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply by 397 wrap around instead of throwing inside a
                // checked context.
                return (Value.GetHashCode() * 397) ^ (int)Unit;
            }
        }

        public static bool operator ==(ColumnWidth left, ColumnWidth right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ColumnWidth left, ColumnWidth right)
        {
            return !left.Equals(right);
        }
        #endregion

        public bool IsAbsolute => Unit == ColumnWidthUnit.Pixel;
        public bool IsAuto => Unit == ColumnWidthUnit.Auto;
        public bool IsStar => Unit == ColumnWidthUnit.Star;
        public override string ToString()
        {
            return $"{Unit}, {Value}";
        }
    }
}
