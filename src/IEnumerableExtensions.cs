/*
 * Adds a List-style ForEach to any sequence, calling the action on each item in enumeration order.
 */
using System;
using System.Collections.Generic;

public static class IEnumerableExtensions
{
    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items)
        {
            action(item);
        }
    }

}
