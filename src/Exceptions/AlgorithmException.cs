/*
 * Defines a serializable exception type deriving from Exception, whose three standard constructors
 * pass their arguments to the base class.
 */
using System;

namespace Lib.NetExtension.Exceptions;

[Serializable]
public class AlgorithmException : Exception
{
    public AlgorithmException()
    {
    }

    public AlgorithmException(string message)
        : base(message)
    {
    }

    public AlgorithmException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
