/*
 * Walks chains of exceptions: unwrapping AggregateException layers, joining messages along
 * InnerException, and enumerating the chain lazily from the outermost exception inward.
 */
using System;
using System.Collections.Generic;

namespace Lib.NetExtension.Extensions;

public static class ExceptionExtensions
{
    public static Exception SkipAggregateExceptions(this Exception exception)
    {
        Exception e = exception;
        while (e is AggregateException aggregateException)
            e = aggregateException.InnerException;
        return e;
    }

    public static string JoinExceptionMessages(this Exception e, string joinSymbol = "; ")
    {
        // Example: an outer exception "A" wrapping "B" gives "A; B" with the default separator.
        var messages = new List<string> { e.Message };
        for (var innerException = e.InnerException; innerException is not null; innerException = innerException.InnerException)
            messages.Add(innerException.Message);
        return string.Join(joinSymbol, messages);
    }


    public static IEnumerable<Exception> GetExceptionChain(this Exception e)
    {
        for (Exception ex = e; ex is not null; ex = ex.InnerException)
            yield return ex;
    }
}
