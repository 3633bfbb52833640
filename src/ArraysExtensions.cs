using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ArraysExtensions
{
    /// <summary>
    /// To return a random item of List.
    /// </summary>
    public static T PeekRandomItem<T>(this List<T> list)
    {
        if (list.IsNullOrEmpty())
            return default(T);

        return list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// To return a random item and remove it from list.
    /// </summary>
    public static T PopRandomItem<T>(this List<T> list)
    {
        var item = list.PeekRandomItem();
        list.Remove(item);

        return item;
    }

    public static bool IsNullOrEmpty<T>(this List<T> list)
    {
        return list == null || list.Count == 0;
    }
    /// <summary>
    /// To return a random item of IEnumerable.
    /// </summary>
    public static T PeekRandomItem<T>(this IEnumerable<T> collection)
    {
        return collection.ElementAtOrDefault(Random.Range(0, collection.Count()));
    }
}
