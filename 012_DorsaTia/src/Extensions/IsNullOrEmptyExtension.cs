/*
 * Reports whether a sequence is null or yields no items. It reads at most one item, so a deferred
 * query runs only until its first result.
 */
using System.Collections;
using System.Collections.Generic;

namespace DorsaTia.Extensions;

public static class IsNullOrEmptyExtension
{
    public static bool IsNullOrEmpty(this IEnumerable source)
    {
        if (source != null)
            foreach (var _ in source)
                return false;
        return true;
    }

    public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
    {
        if (source != null)
            foreach (var _ in source)
                return false;
        return true;
    }
}
