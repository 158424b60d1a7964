/*
 * Static guard helpers that throw ArgumentNullException, ArgumentException or
 * ArgumentOutOfRangeException, with messages taken from the resource class. Some return the
 * checked value so a check can sit inside an expression. The IConvertibleTo<decimal> overloads
 * forward the converted value to the decimal checks. Composite checks call NotNull first, so a
 * null input reports a null error before any content or range test runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Lib.NetExtension.Attributes.Code;
using Lib.NetExtension.Misc;
using Lib.NetExtension.Properties;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace Lib.NetExtension
{
  [PublicAPI]
  public static class ArgumentValidation
  {
    /// <summary>
    /// Returns the same reference, so the check can be chained as an extension call or used inside
    /// an assignment; null throws with the given name.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ContractAnnotation("argument:null=>halt")]
    public static T NotNull<T>([NoEnumeration(), ValidatedNotNull()][NotNull()]this T argument, [InvokerParameterName()]string argumentName) where T:class
    {
      if(argument == null)
        throw new ArgumentNullException(argumentName);
      return argument;
    }

    /// <summary>
    /// A Nullable&lt;T&gt; without a value throws, and one with a value is returned unwrapped; for
    /// example, an int? holding 5 returns the int 5.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ContractAnnotation("argument:null=>halt")]
    public static T NotNull<T>([NoEnumeration(), ValidatedNotNull()][NotNull()]T? argument, [InvokerParameterName()]string argumentName) where T:struct
    {
      if(!argument.HasValue)
        throw new ArgumentNullException(argumentName);
      return argument.Value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ContractAnnotation("argument:null=>halt")]
    public static void NotNull([NoEnumeration(), ValidatedNotNull()][NotNull()]object argument, [InvokerParameterName()]string argumentName)
    {
      if(argument == null)
        throw new ArgumentNullException(argumentName);
    }

    /// <summary>
    /// Conditional("DEBUG") removes the call, including the evaluation of its arguments, from
    /// callers compiled without the DEBUG symbol.
    /// </summary>
    [ContractAnnotation("argument:null=>halt")]
    [Conditional("DEBUG")]
    public static void NotNullD([NoEnumeration(), ValidatedNotNull()][NotNull()]object argument, [InvokerParameterName()]string argumentName)
    {
      if(argument == null)
        throw new ArgumentNullException(argumentName);
    }

    [ContractAnnotation("argument:null=>halt")]
    public static void NotEmptyString(string argument, [InvokerParameterName()]string argumentName)
    {
      // Null is reported as ArgumentNullException before the length test, and only the empty
      // string fails here, so " " passes.
      NotNull(argument,argumentName);
      if(argument.Length == 0)
        throw new ArgumentException(Lib.NetExtension.Properties.Resources.ArgumentValidation_NotEmptyString_String_is_empty, argumentName);
    }

    [ContractAnnotation("argument:null=>halt")]
    public static void NotEmpty<T>(IReadOnlyCollection<T> argument, [InvokerParameterName()]string argumentName)
    {
      // A null collection fails first; after that, Count 0 throws ArgumentException.
      NotNull(argument,argumentName);
      if(argument.Count == 0)
        throw new ArgumentException(Lib.NetExtension.Properties.Resources.ArgumentValidation_NotEmpty_Collection_is_empty, argumentName);
    }

    /// <summary>
    /// Zero passes, and the value is returned so the check can be used inline.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int NotNegative(int argument, [InvokerParameterName()]string argumentName)
    {
      if(argument < 0)
        throw new ArgumentOutOfRangeException(argumentName, Lib.NetExtension.Properties.Resources.ArgumentValidation_NotNegative_The_number_is_negative);
      return argument;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void NotNegative(double argument, [InvokerParameterName()]string argumentName)
    {
      // NaN compares false with 0, so NaN passes this check, and so does negative zero.
      if(argument < 0)
        throw new ArgumentOutOfRangeException(argumentName, Lib.NetExtension.Properties.Resources.ArgumentValidation_NotNegative_The_number_is_negative);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void NotNegative(decimal argument, [InvokerParameterName()]string argumentName)
    {
      if(argument < decimal.Zero)
        throw new ArgumentOutOfRangeException(argumentName, Lib.NetExtension.Properties.Resources.ArgumentValidation_NotNegative_The_number_is_negative);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void NotNegative(IConvertibleTo<decimal> argument, [InvokerParameterName()]string argumentName)
    {
      // ConvertedValue is a decimal, so this call resolves to the decimal overload.
      NotNegative(argument.ConvertedValue, argumentName);
    }

    public static void Positive(double argument, [InvokerParameterName()]string argumentName)
    {
      // Zero is rejected, and NaN passes because NaN <= 0 is false.
      if(argument <= 0)
        throw new ArgumentOutOfRangeException(argumentName, Lib.NetExtension.Properties.Resources.ArgumentValidation_Positive_The_number_must_be_positive);
    }

    public static void Positive(int argument, [InvokerParameterName()]string argumentName)
    {
      if(argument <= 0)
        throw new ArgumentOutOfRangeException(argumentName, Lib.NetExtension.Properties.Resources.ArgumentValidation_Positive_The_number_must_be_positive);
    }

    public static void Positive(IConvertibleTo<decimal> argument, [InvokerParameterName()]string argumentName)
    {
      Positive(argument.ConvertedValue, argumentName);
    }

    public static void Positive(decimal argument, [InvokerParameterName()]string argumentName)
    {
      if(argument <= Decimal.Zero)
        throw new ArgumentOutOfRangeException(argumentName, Lib.NetExtension.Properties.Resources.ArgumentValidation_Positive_The_number_must_be_positive);
    }

    public static void NotNaN(double argument, [InvokerParameterName()]string argumentName)
    {
      if(Double.IsNaN(argument))
        throw new ArgumentOutOfRangeException(argumentName, Lib.NetExtension.Properties.Resources.ArgumentValidation_NotNaN_The_number_is_NaN);
    }

    public static void NotInfinity(double argument, [InvokerParameterName()]string argumentName)
    {
      // Both positive and negative infinity throw, and NaN does not.
      if(Double.IsInfinity(argument))
        throw new ArgumentOutOfRangeException(argumentName, Lib.NetExtension.Properties.Resources.ArgumentValidation_NotInfinity_The_number_is_infinity);
    }

    /// <summary>
    /// A null argumentName is rejected first. The argument goes through the object overload of
    /// NotNull, so a null reports the name "argument", and non-nullable value types box to non-null
    /// and pass.
    /// </summary>
    public static void Equal<T>(T argument, T operand, string argumentName)
    {
      NotNull(argumentName, nameof(argumentName));
      NotNull(argument, nameof(argument));
      // The argument's own virtual Equals decides what counts as equal.
      if(!argument.Equals(operand))
        throw new ArgumentOutOfRangeException(argumentName, string.Format(Lib.NetExtension.Properties.Resources.ArgumentValidation_Equal_The_value_must_be_equal_to, operand));
    }

    public static void GreaterOrEqual<T>(IComparable<T> argument, T operand, string argumentName)
    {
      NotNull(argumentName, nameof(argumentName));
      NotNull(argument, nameof(argument));
      // Equal values pass: with operand 5, an argument of 5 passes and 4 throws.
      if(argument.CompareTo(operand) < 0)
        throw new ArgumentOutOfRangeException(argumentName, $"{Lib.NetExtension.Properties.Resources.ArgumentValidation_GreaterOrEqual_The_value_must_be_greater_or_equal_to_}{operand}");
    }

    public static void InRange<T>(IComparable<T> argument, T min, T max)
    {
      NotNull(argument,nameof(argument));
      // Both bounds are inclusive: with min 1 and max 10, the values 1 and 10 pass while 0 and 11
      // throw. If min exceeds max, every value throws, and the exception carries no parameter
      // name.
      if(argument.CompareTo(min) < 0 || argument.CompareTo(max) > 0)
        throw new ArgumentException($"Value {argument} is out of range [{min},{max}]");
    }

    public static void CheckExpectedType<T>(object argument, [InvokerParameterName()]string argumentName)
    {
      NotNull(argument,nameof(argument));
      // The is test accepts derived and implementing types, and a null argument reports the name
      // "argument" rather than argumentName.
      if(!(argument is T))
        throw new ArgumentException(string.Format(Lib.NetExtension.Properties.Resources.ArgumentValidation_CheckExpectedType_Type,typeof(T),argument.GetType()), argumentName);
    }
  }
}
