/*
 * Supplies rounding, comparison, NaN and infinity checks, formatting and division helpers for
 * floating-point and decimal numbers. Rounding uses MidpointRounding.AwayFromZero, so halves move
 * away from zero (2.5 to 3, -2.5 to -3) rather than to even. Tolerance checks default to
 * double.Epsilon, the smallest positive double, so they accept only exact equality or a difference
 * of that one tiny step. Several helpers build on IsNaN, IsFloatingPointZero and MathRound defined
 * here.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace Lib.NetExtension.Extensions;

[PublicAPI]
public static class NumericExtensions
{
    public static double MinWithNaN(this double me, double other)
    {
        // NaN is ignored: if either side is NaN the other one is returned, and NaN comes back only
        // when both are NaN.
        if (other.IsNaN())
            return me;
        if (me.IsNaN())
            return other;
        return Math.Min(me, other);
    }

    public static double MaxWithNaN(this double me, double other)
    {
        if (other.IsNaN())
            return me;
        if (me.IsNaN())
            return other;
        return Math.Max(me, other);
    }

    public static double MathRoundByBasis(this double value, double basis)
    {
        // Example: 7.3 with basis 0.5 gives 14.6, which rounds to 15, and 15 times 0.5 is 7.5.
        return (value / basis).MathRound() * basis;
    }

    public static int MathRoundToInt(this float d)
    {
        return (int)Math.Round(d, MidpointRounding.AwayFromZero);
    }

    public static int MathRoundToInt(this double d)
    {
        return (int)Math.Round(d, MidpointRounding.AwayFromZero);
    }

    public static long MathRoundToLong(this double d)
    {
        return (long)Math.Round(d, MidpointRounding.AwayFromZero);
    }

    public static int MathRoundToInt(this decimal d)
    {
        return (int)Math.Round(d, MidpointRounding.AwayFromZero);
    }

    public static double MathRound(this double d)
    {
        return Math.Round(d, MidpointRounding.AwayFromZero);
    }

    public static double MathRound(this double d, int decimals)
    {
        //Раунд с отрицательным количеством десятичных знаков
        //Округление до 10,100,1000 итд
        if (decimals < 0)
        {
            // Example: d = 1234, decimals = -2: pow is 0.01, 12.34 rounds to 12, 12 / 0.01 is
            // about 1200, and the outer MathRound removes any fraction the division leaves.
            double pow = Math.Pow(10, decimals);
            return MathRound(MathRound(d * pow) / pow);
        }
        //Раунд нормальный
        return Math.Round(d, decimals, MidpointRounding.AwayFromZero);
    }

    public static decimal MathRound(this decimal d)
    {
        return Math.Round(d, MidpointRounding.AwayFromZero);
    }

    public static decimal MathRound(this decimal d, int decimals)
    {
        return Math.Round(d, decimals, MidpointRounding.AwayFromZero);
    }

    public static int TruncateToInt(this double d)
    {
        return (int)Math.Truncate(d);
    }

    public static int CeilingToInt(this double d)
    {
        return (int)Math.Ceiling(d);
    }

    public static bool IsIntegral(this double d)
    {
        // Example: 3.0 % 1 is 0, so true; 3.5 gives 0.5, so false; Abs handles negative remainders
        // such as -3.5 % 1 = -0.5.
        return Math.Abs(d % 1.0).IsFloatingPointZero();
    }

    public static bool IsFloatingPointEqual(this double me, double aOther, double aEpsilon = double.Epsilon)
    {
        // The equality test lets equal infinities match, because their difference would be NaN and
        // fail the tolerance check.
        if (aOther == me)
            return true;
        return Math.Abs(me - aOther) <= aEpsilon;
    }

    public static bool IsFloatingPointEqual(this double? me, double? aOther, double aEpsilon = double.Epsilon)
    {
        // Two nulls count as equal; exactly one null counts as unequal.
        if (!aOther.HasValue && !me.HasValue)
            return true;
        if (!aOther.HasValue || !me.HasValue)
            return false;
        if (aOther == me)
            return true;
        return me.Value.IsFloatingPointEqual(aOther.Value, aEpsilon);
    }

    public static bool IsFloatingPointZero(this double me)
    {
        if (me == 0.0)
            return true;
        return Math.Abs(me) <= double.Epsilon;
    }

    public static int FloatingPointCompare(this double double1, double double2)
    {
        // If either side is NaN, diff is NaN, both comparisons are false, and the result is -1.
        double diff = double1 - double2;
        if (Math.Abs(diff) <= double.Epsilon)
            return 0;
        if (diff > 0)
            return 1;
        return -1;
    }

    public static bool IsNaN(this double d)
    {
        return double.IsNaN(d);
    }

    public static bool IsNaN(this float d)
    {
        return float.IsNaN(d);
    }

    public static bool IsEqualIncludingNaN(this double d, double x)
    {
        if (d.IsNaN() && x.IsNaN())
            return true;

        // Plain == is false for NaN, so the check above is what makes two NaNs equal.
        return d == x;
    }

    public static bool IsExceptional(this double d)
    {
        // The extreme finite values count as exceptional alongside NaN and the infinities.
        return d.IsNaN() || d.IsInfinity() || d == double.MaxValue || d == double.MinValue;
    }

    public static bool IsExceptional(this float d)
    {
        return d.IsNaN() || d.IsInfinity() || d == float.MaxValue || d == float.MinValue;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsInfinity(this double d)
    {
        return double.IsInfinity(d);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsInfinity(this float d)
    {
        return float.IsInfinity(d);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsPositiveInfinity(this double d)
    {
        return double.IsPositiveInfinity(d);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsNegativeInfinity(this double d)
    {
        return double.IsNegativeInfinity(d);
    }

    /// <summary>
    /// Normalizes decimal to remove trailing zeroes. E.g. turns 1.0000m into 1m
    /// </summary>
    public static decimal Normalize(this decimal d)
    {
        return d / 1.000000000000000000000000000000000m;
    }

    public static int GetDecimalPlaces(this decimal d)
    {
        var bits = decimal.GetBits(d);
        // Element 3 of GetBits holds the scale in bits 16 to 23, which the masks and shift
        // extract; example: 1.250m has scale 3.
        return (bits[3] & 0x7FFFFFF) >> 16 & 0xFFFFFF;
    }

    /// <summary>
    /// The "0" before the point keeps the leading zero of values below 1, as in the overload below.
    /// </summary>
    public static string ToStringWithFixedPoint(this double d, IFormatProvider formatProvider, int maxPrecision = 15)
    {
        return d.ToString("0." + new string('#', maxPrecision), formatProvider);
    }

    public static string ToStringWithFixedPoint(this double d, int maxPrecision = 15)
    {
        // Uses the current culture for the decimal separator; example: maxPrecision 3 gives format
        // "0.###", so 0.12345 prints 0.123 and 2.0 prints 2.
        return d.ToString("0." + new string('#', maxPrecision));
    }

    public static string ToStringSign(this double d, int digits)
    {
        // Zero and positive values get a leading "+", and negatives keep their own "-"; example:
        // 1.5 with 2 digits gives "+1.50".
        var s = d.ToString($"F{digits}");
        if (d < 0)
            return s;
        return "+" + s;
    }

    public static double DivideBy(this int nominator, int denominator, double defaultValue = 0.0d)
    {
        // A zero numerator returns 0 before the denominator is checked, so 0 / 0 gives 0, not
        // defaultValue; example: 1.DivideBy(0, -1) gives -1.
        if (nominator == 0)
            return 0.0d;
        if (denominator == 0)
            return defaultValue;
        // Multiplying by 1.0 forces floating division, so 1 / 4 gives 0.25 instead of integer 0.
        return (1.0d * nominator) / denominator;
    }

    public static double DivideBy(this double nominator, double denominator, double defaultValue = 0.0d)
    {
        // Both zero tests use IsFloatingPointZero, so only 0 and values within double.Epsilon
        // count as zero.
        if (nominator.IsFloatingPointZero())
            return 0.0d;
        if (denominator.IsFloatingPointZero())
            return defaultValue;
        return (1.0d * nominator) / denominator;
    }
}
