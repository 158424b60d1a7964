/*
 * Checks ArgumentValidation both ways: passing inputs return without throwing, with NotNull
 * handing back its argument, and each failing input throws a given ArgumentException type whose
 * ParamName is the caller's name and whose message begins with a fixed text.
 */
namespace Lib.NetExtension.Tests;

public class ArgumentValidationTests
{
    [Fact]
    public void ValidArgumentsPassAndNotNullHandsTheArgumentBack()
    {
        var text = "x";
        // Assert.Same proves NotNull returns the very same reference, so it can be used inline in
        // an expression.
        Assert.Same(text, text.NotNull(nameof(text)));
        Assert.Equal(5, ArgumentValidation.NotNull((int?)5, "n"));
        ArgumentValidation.NotEmptyString("a", "s");
        ArgumentValidation.NotEmpty(new[] { 1 }, "c");
        Assert.Equal(0, ArgumentValidation.NotNegative(0, "n"));
        // NaN passes NotNegative; catching NaN is left to NotNaN.
        ArgumentValidation.NotNegative(double.NaN, "n");
        ArgumentValidation.Positive(0.5, "p");
        ArgumentValidation.Equal(2, 2, "q");
        ArgumentValidation.GreaterOrEqual(3, 3, "g");
        // Both bounds are inclusive: 1 and 5 pass for the range 1 to 5.
        ArgumentValidation.InRange(1, 1, 5);
        ArgumentValidation.InRange(5, 1, 5);
        // A derived type (ArgumentException) satisfies an expected base type (Exception).
        ArgumentValidation.CheckExpectedType<Exception>(new ArgumentException(), "e");
    }

    [Fact]
    public void FailingChecksThrowWithTheResourceMessageAndTheCallersName()
    {
        Check<ArgumentNullException>(() => ArgumentValidation.NotNull((string)null, "arg"), "Value cannot be null");
        Check<ArgumentNullException>(() => ArgumentValidation.NotNull((int?)null, "arg"), "Value cannot be null");
        Check<ArgumentException>(() => ArgumentValidation.NotEmptyString("", "arg"), "String is empty");
        Check<ArgumentException>(() => ArgumentValidation.NotEmpty(Array.Empty<int>(), "arg"), "Collection is empty");
        Check<ArgumentOutOfRangeException>(() => ArgumentValidation.NotNegative(-1, "arg"), "The number is negative");
        Check<ArgumentOutOfRangeException>(() => ArgumentValidation.NotNegative(-0.5, "arg"), "The number is negative");
        Check<ArgumentOutOfRangeException>(() => ArgumentValidation.NotNegative(-1m, "arg"), "The number is negative");
        // Zero is rejected by Positive for int, double and decimal alike.
        Check<ArgumentOutOfRangeException>(() => ArgumentValidation.Positive(0, "arg"), "The number must be positive");
        Check<ArgumentOutOfRangeException>(() => ArgumentValidation.Positive(0.0, "arg"), "The number must be positive");
        Check<ArgumentOutOfRangeException>(() => ArgumentValidation.Positive(0m, "arg"), "The number must be positive");
        Check<ArgumentOutOfRangeException>(() => ArgumentValidation.NotNaN(double.NaN, "arg"), "The number is NaN");
        Check<ArgumentOutOfRangeException>(() => ArgumentValidation.NotInfinity(double.NegativeInfinity, "arg"), "The number is infinity");
        Check<ArgumentOutOfRangeException>(() => ArgumentValidation.Equal(1, 2, "arg"), "The value must be equal to 2");
        Check<ArgumentOutOfRangeException>(() => ArgumentValidation.GreaterOrEqual(1, 2, "arg"), "The value must be greater or equal to 2");
        Check<ArgumentException>(() => ArgumentValidation.CheckExpectedType<string>(1, "arg"),
            "Type System.String is expected, but the argument is of type System.Int32");

        // Assert.Throws<T> demands the exact exception type, not a subclass; StartsWith is used
        // because ArgumentException appends the parameter name to Message.
        static void Check<T>(Action action, string message) where T : ArgumentException
        {
            var e = Assert.Throws<T>(action);
            Assert.Equal("arg", e.ParamName);
            Assert.StartsWith(message, e.Message);
        }
    }

    [Fact]
    public void InRangeRejectsValuesJustOutsideItsBounds()
    {
        // 0 and 6 lie just outside 1 to 5; the exact type expected is ArgumentException, not
        // ArgumentOutOfRangeException.
        Assert.Throws<ArgumentException>(() => ArgumentValidation.InRange(0, 1, 5));
        Assert.Throws<ArgumentException>(() => ArgumentValidation.InRange(6, 1, 5));
    }
}
