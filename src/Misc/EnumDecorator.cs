/*
 * Pairs an enum value with a display name and gives the pair value equality, ordering and
 * comparison operators. The name comes from the value's Description, DisplayName or Display
 * attribute, in that order, and otherwise from the value's text. Equality needs both value and
 * name to match, while ordering looks at the value alone, and a null value sorts before
 * everything. The generic subclass adds a typed Value and an implicit conversion from the enum.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Misc;

[PublicAPI]
public class EnumDecorator : IEquatable<EnumDecorator>, IComparable<EnumDecorator>, IComparable
{
    public EnumDecorator(Enum value)
    {
        Value = value;

        if (Value != null)
        {
            var description = Value.GetDescriptionAttribute();
            if (description != null)
            {
                DisplayName = description.Description;
            }
            else
            {
                var displayName = Value.GetDisplayNameAttribute();
                if (displayName != null)
                {
                    DisplayName = displayName.DisplayName;
                }
                else
                {
#pragma warning disable CA1416
                    var display = Value.GetDisplayAttribute();
                    if (display != null)
                    {
                        DisplayName = display.GetName();
                    }
                    else
                    {
                        DisplayName = value.ToString();
                    }
#pragma warning restore CA1416
                }
            }
        }
        else
        {
            DisplayName = null;
        }
    }

    public EnumDecorator(Enum value, string displayName)
    {
        Value = value;
        DisplayName = displayName;
    }

    public override int GetHashCode()
    {
        // Hashes the same two fields that Equals compares, with null counting as zero.
        return ((Value != null ? Value.GetHashCode() : 0) * 397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
    }

    public Enum Value { get; }

    public string DisplayName { get; }

    public override string ToString()
    {
        return DisplayName ?? string.Empty;
    }

    public override bool Equals(object obj)
    {
        return obj is EnumDecorator other
            && Equals(other);
    }

    public bool Equals(EnumDecorator other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // The same value with a different display name counts as unequal.
        return Equals(Value, other.Value)
            && string.Equals(DisplayName, other.DisplayName);
    }

    /// <summary>
    /// Null on either side sorts first; decorators and enums compare by the enum's own order,
    /// integers by numeric value (Value 2 against 5 gives -1), and any other type compares as
    /// equal, giving 0.
    /// </summary>
    public int CompareTo(object obj)
    {
        if ((obj == null) && (Value == null))
        {
            return 0;
        }

        if (obj == null)
        {
            return 1;
        }

        if (Value == null)
        {
            return -1;
        }

        switch (obj)
        {
            case EnumDecorator enumDecorator:
                return Value.CompareTo(enumDecorator.Value);

            case Enum @enum:
                return Value.CompareTo(@enum);

            default:
                {
                    if (obj.GetType().IsIntegralType())
                    {
                        return Convert.ToInt64(Value).CompareTo(Convert.ToInt64(obj));
                    }

                    break;
                }
        }

        return 0;
    }

    public int CompareTo(EnumDecorator other)
    {
        // A null Value or a null other counts as smallest, and two such sides give 0.
        if (Value == null)
        {
            if (other?.Value == null)
            {
                return 0;
            }
        }

        if (other?.Value == null)
        {
            return 1;
        }

        if (Value == null)
        {
            return -1;
        }

        return Value.CompareTo(other.Value);
    }

    public static bool operator ==(EnumDecorator left, EnumDecorator right)
    {
        if (left is null)
        {
            return right is null;
        }

        return left.Equals(right);
    }

    public static bool operator !=(EnumDecorator left, EnumDecorator right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Null sorts below any non-null decorator, matching CompareTo: null &lt; x is true unless x is
    /// null too.
    /// </summary>
    public static bool operator <(EnumDecorator left, EnumDecorator right)
    {
        return left is null ? !(right is null) : left.CompareTo(right) < 0;
    }

    public static bool operator <=(EnumDecorator left, EnumDecorator right)
    {
        // A null left is below or equal to anything, null included.
        return left is null || left.CompareTo(right) <= 0;
    }

    public static bool operator >(EnumDecorator left, EnumDecorator right)
    {
        return left is not null && left.CompareTo(right) > 0;
    }

    public static bool operator >=(EnumDecorator left, EnumDecorator right)
    {
        return left is null ? right is null : left.CompareTo(right) >= 0;
    }
}

[PublicAPI]
public class EnumDecorator<T> : EnumDecorator
    where T : Enum
{
    public EnumDecorator(T value)
        : base(value)
    {
        // Hides the base Value with a typed copy of the same value; the base constructor still
        // fills the base Value and DisplayName.
        Value = value;
    }

    public new T Value { get; }

    /// <summary>
    /// Lets an enum value be passed where an EnumDecorator&lt;T&gt; is expected, building its name
    /// through the attribute lookup.
    /// </summary>
    public static implicit operator EnumDecorator<T>(T x)
    {
        return new EnumDecorator<T>(x);
    }
}
