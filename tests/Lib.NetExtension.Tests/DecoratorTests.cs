/*
 * Tests the decorators. Meters wraps a double as a comparable and convertible value with its own
 * TypeConverter, and Grade wraps a string as comparable only. The tests show that a decorator
 * equals, hashes and compares like its bare inner value and orders null before any value. They
 * also show that it converts through IConvertible and rejects comparison with unrelated types.
 */
using System.ComponentModel;
using System.Globalization;
using Lib.NetExtension.Decorators;

namespace Lib.NetExtension.Tests;

/// <summary>
/// TypeDescriptor.GetConverter finds the nested Converter through this attribute.
/// </summary>
[TypeConverter(typeof(Converter))]
public sealed class Meters : BaseComparableAndConvertibleDecorator<Meters, double>
{
    public Meters(double value) => Value = value;

    public double Value { get; }

    protected override double InnerValue => Value;

    public override Meters Clone() => new(Value);

    private sealed class Converter : BaseTypeConverter
    {
        protected override Meters CreateDecoratorFromParseResult(TypeConverterParseResult parseResult) => new(parseResult.Value);

        /// <summary>
        /// TrimEnd drops a trailing m unit, so both "2.5m" and "1.5" parse.
        /// </summary>
        protected override TypeConverterParseResult Parse(string s, CultureInfo culture) => new(double.Parse(s.TrimEnd('m'), culture));
    }
}

public sealed class Grade : BaseComparableDecorator<Grade, string>
{
    public Grade(string value) => InnerValue = value;

    protected override string InnerValue { get; }

    public override Grade Clone() => new(InnerValue);
}

public class DecoratorTests
{
    [Fact]
    public void TypeConverterParsesTextAndConvertsOtherValues()
    {
        var converter = TypeDescriptor.GetConverter(typeof(Meters));
        Assert.True(converter.CanConvertFrom(typeof(string)));
        Assert.Equal(2.5, ((Meters)converter.ConvertFrom(null, CultureInfo.InvariantCulture, "2.5m")).Value);
        // An int source never reaches Parse, which only takes strings, yet still becomes 5.0.
        Assert.Equal(5.0, ((Meters)converter.ConvertFrom(5)).Value);
        Assert.Equal(1.5, ((Meters)converter.ConvertFrom(null, null, "1.5")).Value);
    }

    [Fact]
    public void DecoratorEqualsItsBareInnerValue()
    {
        var two = new Meters(2);
        Assert.True(two.Equals(2.0));
        Assert.True(two.Equals((object)2.0));
        Assert.True(two == 2.0);
        Assert.True(two == new Meters(2));
        Assert.True(two != new Meters(3));
        // The string "2" is not equal even though it would parse; only the inner type counts.
        Assert.False(two.Equals("2"));
        // The hash equals the inner double's hash, keeping it consistent with equality to the bare
        // 2.0.
        Assert.Equal(2.0.GetHashCode(), two.GetHashCode());
        Assert.Equal(2.0, (double)two);
        Assert.Equal(two, ((ICloneable)two).Clone());
        Assert.NotSame(two, two.Clone());
    }

    [Fact]
    public void ComparisonsTreatNullAsTheSmallest()
    {
        Meters none = null;
        var one = new Meters(1);
        Assert.True(none < one);
        // null <= null and null >= null both hold, so two nulls compare as equal.
        Assert.True(none <= (Meters)null);
        Assert.False(none > one);
        Assert.True(none >= (Meters)null);
        Assert.False(none >= one);
        Assert.True(one > none);
        Assert.True(one < 2.0);
        Assert.True(one >= 1.0);
        // Against a null decorator CompareTo returns 1, while a null object argument (see below)
        // throws ArgumentNullException.
        Assert.Equal(1, one.CompareTo((Meters)null));
        Assert.True(one.CompareTo((object)new Meters(3)) < 0);
        Assert.Equal(0, one.CompareTo((object)1.0));

        var grades = new List<Grade> { new("C"), new("A"), new("B") };
        // List.Sort uses the decorator's IComparable, ordering by the inner string.
        grades.Sort();
        Assert.Equal(["A", "B", "C"], grades.Select(x => (string)x));
        Assert.True(new Grade("A") < "B");
    }

    [Fact]
    public void CompareToWithAnUnsupportedTypeThrowsWithTheResourceMessage()
    {
        var e = Assert.Throws<ArgumentException>(() => new Meters(1).CompareTo("text"));
        Assert.StartsWith("Type System.String is not supported for comparison with " + typeof(Meters), e.Message);
        Assert.Throws<ArgumentNullException>(() => new Meters(1).CompareTo((object)null));
    }

    [Fact]
    public void ConvertibleDecoratorConvertsThroughItsInnerValue()
    {
        // ChangeType goes through the inner double: 2.5 becomes 2.5m.
        Assert.Equal(2.5m, Convert.ChangeType(new Meters(2.5), typeof(decimal)));
        Assert.Equal("2.5", Convert.ToString(new Meters(2.5), CultureInfo.InvariantCulture));
        Assert.Equal(TypeCode.Double, new Meters(1).GetTypeCode());
        // A conversion the inner double refuses, such as to DateTime, throws InvalidCastException
        // here too.
        Assert.Throws<InvalidCastException>(() => Convert.ToDateTime(new Meters(1)));
    }
}
