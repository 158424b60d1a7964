/*
 * Defines a NotSupportedException for an enum value, with a message naming the value and its enum
 * type.
 */
using System;

namespace Lib.NetExtension.Exceptions;

[Serializable]
public class UnexpectedValueException : NotSupportedException
{
    public UnexpectedValueException(Enum enumValue)
        : base($"Value '{enumValue}' of enumeration '{enumValue?.GetType().Name}' is not supported")
    { }
}
