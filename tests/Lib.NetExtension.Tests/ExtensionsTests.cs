/*
 * Tests the extension helpers group by group: object property copying and debug formatting, string
 * helpers, number rounding and comparison, date and time-zone conversion, reflection on types and
 * attributes, and exception and task helpers. Each assertion fixes the result for a small input.
 * They include edge cases such as null, NaN, zero divisors, DateTime.MinValue and a type that is
 * itself the interface being looked for.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Lib.NetExtension.Extensions;
using Lib.NetExtension.Misc;

namespace Lib.NetExtension.Tests;

public class ExtensionsTests
{
    #region Objects

    public class Person
    {
        public string Name { get; set; }
        public int Age { get; set; }
        public List<int> Scores { get; set; } = [];
        /// <summary>
        /// Read-only, so CopyPropertiesTo passes over it, while DebugFormatProperties still lists
        /// it.
        /// </summary>
        public string Greeting => "Hi " + Name;
    }

    [Fact]
    public void GetValueOrThrowUnwrapsAValueOrThrowsWithTheResourceMessage()
    {
        int? five = 5, none = null;
        string text = "a", missing = null;
        Assert.Equal(5, five.GetValueOrThrow());
        Assert.Same(text, text.GetValueOrThrow());
        Assert.Same(text, text.AssertNoNull());
        // A null Nullable<int> throws InvalidOperationException with exactly this message, while a
        // null reference throws ArgumentNullException, whose Message also carries the parameter
        // name, hence StartsWith.
        Assert.Equal("Value cannot be null", Assert.Throws<InvalidOperationException>(() => none.GetValueOrThrow()).Message);
        Assert.StartsWith("Value cannot be null", Assert.Throws<ArgumentNullException>(() => missing.GetValueOrThrow()).Message);
        // A custom message turns the null-reference case into an InvalidOperationException with
        // that text.
        Assert.Equal("gone", Assert.Throws<InvalidOperationException>(() => missing.GetValueOrThrow("gone")).Message);
    }

    [Fact]
    public void CopyPropertiesToCopiesWritablePropertiesAndDebugFormatShowsThem()
    {
        var source = new Person { Name = "Ann", Age = 30, Scores = [1, 2] };
        var target = new Person();
        source.CopyPropertiesTo(target);
        Assert.Equal(("Ann", 30), (target.Name, target.Age));
        // The copy is shallow: the target gets the same list instance.
        Assert.Same(source.Scores, target.Scores);

        // Properties appear in declaration order, and the list value is shown through its own
        // properties as Count=2.
        Assert.Equal("Name=Ann, Age=30, Scores=Count=2, Greeting=Hi Ann", source.DebugFormatProperties());
    }

    [Fact]
    public void DebugFormatPropertiesPassesOverIndexers()
    {
        Assert.Contains("Count=2", new List<int> { 1, 2 }.DebugFormatProperties());
        // string's Chars indexer is skipped, leaving only Length.
        Assert.Equal("Length=2", "ab".DebugFormatProperties());
    }

    #endregion

    #region Strings

    [Fact]
    public void StringHelpersWork()
    {
        Assert.Equal("ab", "abc".Truncate(2));
        // A null string passes through Truncate as null.
        Assert.Null(((string)null).Truncate(2));
        Assert.True("".IsNullOrEmpty());
        Assert.Null("".EmptyToNull());
        Assert.Equal("a_b_c", "a+b/c".ReplaceAll(['+', '/'], '_'));
        Assert.Equal("x-y-z", "x1y2z".ReplaceAll(["1", "2"], "-"));
        // Matching starts at index 2: "cd" of "abcd" equals "CD" ignoring case, while "abc" has
        // only "c" left there, too short for "cd".
        Assert.True("abcd".StartsWith("CD", 2, StringComparison.OrdinalIgnoreCase));
        Assert.False("abc".StartsWith("cd", 2, StringComparison.Ordinal));
        // A capital after a lower-case letter starts a new word ("My Type"), while the run of
        // capitals in HTMLPage stays whole; RemoveDoubleWhiteSpaces collapses any doubled spaces.
        Assert.Equal("My Type HTMLPage", "MyType HTMLPage".InsertWhiteSpacesBetweenWords().RemoveDoubleWhiteSpaces());
        Assert.Equal("a b", "a     b".RemoveDoubleWhiteSpaces());

        var sb = new StringBuilder();
        sb.AppendLines(["one", "two"]);
        // Every line gets Environment.NewLine, the last one included.
        Assert.Equal($"one{Environment.NewLine}two{Environment.NewLine}", sb.ToString());

        var id = Guid.NewGuid().ToBase64String();
        // A Guid's 16 bytes encode to 24 Base64 characters ending in two '=' padding characters; a
        // length of 22 shows the padding is dropped, and no '+' or '/' remain.
        Assert.Equal(22, id.Length);
        Assert.DoesNotContain('+', id);
        Assert.DoesNotContain('/', id);
    }

    [Fact]
    public void SplitByLinesSplitsAtBothLineEndsAndDropsBlankLines()
    {
        // Both \r\n and \n end a line, and the empty lines between b and c are dropped.
        Assert.Equal(["a", "b", "c"], "a\r\nb\n\r\n\nc".SplitByLines());
    }

    #endregion

    #region Numbers

    [Fact]
    public void NumberHelpersWork()
    {
        // NaN is passed over: the other operand wins whichever side it is on.
        Assert.Equal(1, double.NaN.MinWithNaN(1));
        Assert.Equal(2, 2.0.MaxWithNaN(double.NaN));
        Assert.Equal(1, 1.0.MinWithNaN(2));
        // Rounds to the nearest multiple of 0.5: 7.3 / 0.5 = 14.6, rounded to 15, times 0.5 gives
        // 7.5.
        Assert.Equal(7.5, 7.3.MathRoundByBasis(0.5));
        // Midpoints round away from zero, 2.5 to 3 and -2.5 to -3, not to even as Math.Round does
        // by default.
        Assert.Equal((3, -3), (2.5.MathRoundToInt(), (-2.5).MathRoundToInt()));
        Assert.Equal(3L, 2.5.MathRoundToLong());
        // Negative digits round left of the decimal point: 1234 to hundreds is 1200.
        Assert.Equal(1200, 1234.0.MathRound(-2));
        // Compared to 10 decimal places, since a binary double cannot hold 1.24 exactly.
        Assert.Equal(1.24, 1.235.MathRound(2), 10);
        Assert.Equal(3m, 2.5m.MathRound());
        Assert.Equal((2, 3), (2.7.TruncateToInt(), 2.1.CeilingToInt()));
        Assert.True(3.0.IsIntegral());
        Assert.True(((double?)null).IsFloatingPointEqual(null));
        Assert.False(((double?)1).IsFloatingPointEqual(null));
        // 1.0 and 1.05 differ by 0.05, which lies inside the given tolerance of 0.1.
        Assert.True(1.0.IsFloatingPointEqual(1.05, 0.1));
        Assert.Equal((0, 1, -1), (1.0.FloatingPointCompare(1.0), 2.0.FloatingPointCompare(1.0), 1.0.FloatingPointCompare(2.0)));
        // Unlike ==, this treats NaN as equal to NaN.
        Assert.True(double.NaN.IsEqualIncludingNaN(double.NaN));
        Assert.True(double.MaxValue.IsExceptional());
        // Normalize drops the trailing zeros of the decimal's scale, so 1.0000m prints as 1, while
        // GetDecimalPlaces counts them: 1.250m gives 3.
        Assert.Equal("1", 1.0000m.Normalize().ToString(CultureInfo.InvariantCulture));
        Assert.Equal(3, 1.250m.GetDecimalPlaces());
        Assert.Equal("1.25", 1.25.ToStringWithFixedPoint(CultureInfo.InvariantCulture));
        // Positive values get an explicit + and the current culture's decimal separator, with the
        // 2 decimals requested.
        Assert.Equal("+1" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "50", 1.5.ToStringSign(2));
        Assert.StartsWith("-", (-1.5).ToStringSign(1));
        // A zero divisor gives the fallback instead of throwing or giving infinity: -1 when it is
        // passed, and 0 for 0/0 when none is passed.
        Assert.Equal((0, 0.5, -1), (0.DivideBy(0), 1.DivideBy(2), 1.DivideBy(0, -1)));
        Assert.Equal(-1, 1.0.DivideBy(0.0, -1));
    }

    [Fact]
    public void ToStringWithFixedPointKeepsTheLeadingZero()
    {
        // 0.5 keeps its leading 0, and 0 stays "0".
        Assert.Equal("0", 0.0.ToStringWithFixedPoint(CultureInfo.InvariantCulture));
        Assert.Equal("0.5", 0.5.ToStringWithFixedPoint(CultureInfo.InvariantCulture));
    }

    #endregion

    #region Dates

    /// <summary>
    /// A fixed +3 hour zone with no daylight saving, so the results do not depend on the machine's
    /// zone.
    /// </summary>
    private static readonly TimeZoneInfo _plus3 = TimeZoneInfo.CreateCustomTimeZone("Plus3", TimeSpan.FromHours(3), "Plus3", "Plus3");

    [Fact]
    public void DateAndTimeZoneHelpersWork()
    {
        var day = new DateTime(1970, 1, 2, 10, 0, 0, DateTimeKind.Utc);
        // 1970-01-02 10:00 UTC is one day (86400 s) plus 10 hours (36000 s) after the epoch; the
        // Unspecified copy gives the same, so it is read as UTC.
        Assert.Equal(86400 + 36000, day.ToUnixTimeSeconds());
        Assert.Equal(86400 + 36000, DateTime.SpecifyKind(day, DateTimeKind.Unspecified).ToUnixTimeSeconds());
        Assert.Equal(new TimeOnly(10, 0), day.GetTimeOnly());
        Assert.Equal(2, day.Convert(x => x.Day));
        Assert.Equal(new TimeOnly(12, 30), day.AddTime(new TimeOnly(2, 30)).GetTimeOnly());

        // A UTC time becomes 13:00 in the +3 zone, but an Unspecified one keeps its 10:00, taken
        // as already being in that zone.
        Assert.Equal(13, day.ToDateTimeOfTimeZone(_plus3).Hour);
        Assert.Equal(10, DateTime.SpecifyKind(day, DateTimeKind.Unspecified).ToDateTimeOfTimeZone(_plus3).Hour);

        Assert.Equal(DateTimeKind.Utc, TimeZoneInfo.Utc.GetDateTimeKind());
        Assert.Equal(DateTimeKind.Local, TimeZoneInfo.Local.GetDateTimeKind());
        // Zones other than UTC and Local map to Unspecified.
        Assert.Equal(DateTimeKind.Unspecified, _plus3.GetDateTimeKind());
        Assert.Equal(13, TimeZoneInfo.Utc.ToAnotherDateTime(day, _plus3).Hour);
        // 13:00 in the +3 zone comes back as 10:00 UTC.
        Assert.Equal(day, _plus3.ToLocalDateTime(DateTime.SpecifyKind(day.AddHours(3), DateTimeKind.Unspecified)).ToUniversalTime());

        var min = TimeZoneInfo.Utc.ToAnotherDateTime(DateTime.MinValue, TimeZoneInfo.Local);
        // DateTime.MinValue comes back with the same ticks and Local kind whatever the machine's
        // offset, so the conversion never drops below the minimum.
        Assert.Equal((DateTime.MinValue.Ticks, DateTimeKind.Local), (min.Ticks, min.Kind));
    }

    #endregion

    #region Types

    [Description("Described")]
    private class Described;

    private class MyPlainType;

    public interface IHasTitle
    {
        [DisplayName("Title text")]
        string Title { get; }
    }

    private class Titled : IHasTitle
    {
        public string Title => "t";
    }

    [Fact]
    public void TypeHelpersWork()
    {
        // List<string> implements IEnumerable<string>, so the item type comes out as string; when
        // there is no match the out value is null.
        Assert.True(typeof(List<string>).IsGenericInterface(typeof(IEnumerable<>), out var item));
        Assert.Equal(typeof(string), item);
        Assert.False(typeof(string).IsGenericInterface(typeof(IList<>), out item));
        Assert.Null(item);
        Assert.True(typeof(Dictionary<string, int>).IsGenericInterface(typeof(IDictionary<,>), out var key, out var value));
        Assert.Equal((typeof(string), typeof(int)), (key, value));

        Assert.True(typeof(char).IsIntegralType());
        // Nullable types count only when the flag is true.
        Assert.False(typeof(int?).IsIntegralType());
        Assert.True(typeof(int?).IsIntegralType(true));
        // decimal counts as floating point, not as integral.
        Assert.False(typeof(decimal).IsIntegralType());
        Assert.True(typeof(decimal?).IsFloatingPointType(true));
        Assert.True(typeof(int?).IsNullableType());
        Assert.Equal(typeof(int), typeof(int?).SkipNullable());
        Assert.Equal(typeof(string), typeof(string).SkipNullable());
        Assert.True(typeof(ArgumentException).IsTypeOrDerivedType<Exception>());
        // Interfaces count too: List<int> is an IList<int>.
        Assert.True(typeof(List<int>).IsTypeOrDerivedType<IList<int>>());
        // A base type is not a subclass of its own derived type.
        Assert.False(typeof(Exception).IsSubclassOf<ArgumentException>());
        Assert.True(typeof(string).IsSystemType());
        Assert.False(typeof(Titled).IsSystemType());

        // The Description attribute wins; without one the name is split into words, unless
        // formatTypeName is false.
        Assert.Equal("Described", typeof(Described).ComposeDisplayName());
        Assert.Equal("My Plain Type", typeof(MyPlainType).ComposeDisplayName());
        Assert.Equal("MyPlainType", typeof(MyPlainType).ComposeDisplayName(formatTypeName: false));

        // The attribute sits on the interface's property, and the search reaches it from the
        // implementing class's property.
        Assert.Equal("Title text", typeof(Titled).GetProperty("Title").FindCustomAttributeRecursively<DisplayNameAttribute>().DisplayName);
        Assert.Null(typeof(Person).GetProperty("Name").FindCustomAttributeRecursively<DisplayNameAttribute>());
    }

    [Fact]
    public void IsGenericInterfaceFindsATypeThatIsItselfTheInterface()
    {
        // Type.GetInterfaces on an interface type leaves out the type itself, yet the helper still
        // matches it.
        Assert.True(typeof(ICollection<int>).IsGenericInterface(typeof(ICollection<>), out var item));
        Assert.Equal(typeof(int), item);
        Assert.True(typeof(IDictionary<string, int>).IsGenericInterface(typeof(IDictionary<,>), out var key, out var value));
        Assert.Equal((typeof(string), typeof(int)), (key, value));
    }

    #endregion

    #region Exceptions and tasks

    [Fact]
    public void ExceptionHelpersWork()
    {
        var inner = new InvalidOperationException("B");
        // Nested AggregateExceptions are peeled away until a non-aggregate exception is reached.
        Assert.Same(inner, new AggregateException(new AggregateException(inner)).SkipAggregateExceptions());
        var outer = new Exception("A", inner);
        // Messages run from outer to inner, joined by "; ".
        Assert.Equal("A; B", outer.JoinExceptionMessages());
        Assert.Equal([outer, inner], outer.GetExceptionChain());
    }

    [Fact]
    public void TaskHelpersWaitForAnyResult()
    {
        Assert.True(Task.CompletedTask.IsFinished());
        // A faulted task counts as finished: WaitForAnyResult returns true instead of throwing.
        Assert.True(Task.FromException(new InvalidOperationException()).WaitForAnyResult(100));
        // A task that never completes times out after 10 ms and gives false.
        Assert.False(new TaskCompletionSource().Task.WaitForAnyResult(10));

        // Results come back in the order the tasks were given, and a plain Task<int> works as
        // well.
        Assert.Equal([1, 2], TaskObserver.Return([TaskObserver.Run(() => 1), TaskObserver.Run(() => 2)]));
        Assert.Equal([3], TaskObserver.Return([Task.FromResult(3)]));

        // Disposing an observer whose task throws does not rethrow.
        using (var failing = TaskObserver.Run(() => throw new InvalidOperationException()))
            Assert.NotNull(failing.Task);
        var observer = TaskObserver.Run(() => throw new InvalidOperationException());
        observer.Dispose();
        // Straight after Dispose, the task is expected to be faulted already.
        Assert.True(observer.Task.IsFaulted);
        // Return rethrows a task's failure wrapped in an AggregateException.
        Assert.Throws<AggregateException>(() => TaskObserver.Return([TaskObserver.Run<int>(() => throw new InvalidOperationException())]));
    }

    #endregion
}
