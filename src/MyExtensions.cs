/*
 * Adds an in-place Fisher–Yates shuffle to lists.
 */
using System.Collections.Generic;

static class MyExtensions
{
    public static void Shuffle<T>(this List<T> list)
    {
        var count = list.Count;
        while (count > 1)
        {
            count--;
            // Next(count + 1) returns 0..count, so an element may keep its place; empty and
            // single-item lists are left untouched.
            var index = ThreadSafeRandom.ThisThreadsRandom.Next(count + 1);
            var value = list[index];
            list[index] = list[count];
            list[count] = value;
        }
    }
}
