/*
 * Helpers that insert items into an ascending List<T> while keeping its order, and that drop a
 * list's last item.
 */
using System.Collections;

namespace JalbeDex.Presentation.Controls.Chart.Extensions;

public static class ListExtensions
{
    public static void AddSorted<T>(this List<T> list, T item) where T : IComparable<T>
    {
        if (list == null)
        {
            return;
        }

        if (list.Count == 0)
        {
            list.Add(item);
            return;
        }

        // Items not below the last element are appended, and items not above the first are put at
        // the front. Both cases skip the search, and equal items at the end go after their
        // matches.
        if (list[^1].CompareTo(item) <= 0)
        {
            list.Add(item);
            return;
        }

        if (list[0].CompareTo(item) >= 0)
        {
            list.Insert(0, item);
            return;
        }

        var index = list.BinarySearch(item);
        // BinarySearch returns the complement of the insertion point when no equal element exists.
        // The ~ operator recovers it, so -3 becomes index 2.
        if (index < 0)
        {
            index = ~index;
        }

        list.Insert(index, item);
    }

    public static void AddRangeSorted<T>(this List<T> list, IEnumerable<T> collection) where T : IComparable<T>
    {
        foreach (var item in collection)
        {
            list.AddSorted(item);
        }
    }

    public static void RemoveLast(this IList list)
    {
        // An empty list is left unchanged.
        if (list.Count <= 0)
        {
            return;
        }

        list.RemoveAt(list.Count - 1);
    }
}
