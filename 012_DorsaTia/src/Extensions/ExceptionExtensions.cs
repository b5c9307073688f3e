/*
 * Walks a chain of objects lazily; here it follows exception chains through InnerException to
 * collect their messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.Extensions;

public static class ExceptionExtensions
{
    /// <summary>
    /// canContinue is tested before each yield, so the source itself is skipped when it already
    /// fails the test.
    /// </summary>
    public static IEnumerable<TSource> FromHierarchy<TSource>(this TSource source, Func<TSource, TSource> nextItem, Func<TSource, bool> canContinue)
    {
        var current = source;
        while (canContinue(current))
        {
            yield return current;
            current = nextItem(current);
        }
    }

    public static IEnumerable<TSource> FromHierarchy<TSource>(this TSource source, Func<TSource, TSource> nextItem)
        where TSource : class
    {
        return FromHierarchy(source, nextItem, s => s != null);
    }

    public static string GetAllMessages(this Exception exception)
    {
        // Messages run outermost first: an exception "A" wrapping "B" gives "A" and "B" on
        // separate lines, and GetRootMessage returns "B".
        var messages = exception.FromHierarchy(ex => ex.InnerException)
            .Select(ex => ex.Message);
        return string.Join(Environment.NewLine, messages);
    }

    public static string GetRootMessage(this Exception exception)
    {
        return exception.FromHierarchy(ex => ex.InnerException)
            .Select(ex => ex.Message)
            .LastOrDefault();
    }
}
