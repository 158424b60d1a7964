/*
 * Defines a serializable FormatException subtype, marked as public API, whose three constructors
 * pass the message and inner exception straight to FormatException.
 */
using System;
using JetBrains.Annotations;

namespace Lib.NetExtension.Exceptions;

[Serializable, PublicAPI]
public class ContentFormatException : FormatException
{
    public ContentFormatException()
    { }

    public ContentFormatException(string message)
        : base(message)
    { }

    public ContentFormatException(string message, Exception innerException)
        : base(message, innerException)
    { }
}
