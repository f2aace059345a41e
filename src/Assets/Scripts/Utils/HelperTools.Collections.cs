/*
 * Generic helpers for pools of scene objects, lists, arrays, enums and two-dimensional matrices,
 * as extension methods and plain statics. Randomness comes from UnityEngine.Random, so results
 * follow Unity's random state. The matrix helpers return new arrays and leave the input unchanged;
 * the two rotations swap width and height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class HelperTools
{
    #region Pools

    // Keeps exactly count active items, instantiating prefab under parent or destroying the extra ones.
    public static void NormalizePool<T>(ref List<T> pool, GameObject prefab, Transform parent, int count) where T : Component
    {
        // A null pool becomes an empty list, which the ref hands back to the caller.
        pool ??= new List<T>();
        // Trims from the end, destroying the GameObject of each extra item that still exists; a
        // negative count trims the pool to empty.
        while (pool.Count > Mathf.Max(0, count))
        {
            if (pool[pool.Count - 1] != null)
            {
                // Destroy takes effect at the end of the frame, while the item leaves the list at
                // once.
                UnityEngine.Object.Destroy(pool[pool.Count - 1].gameObject);
            }
            pool.RemoveAt(pool.Count - 1);
        }
        while (pool.Count < count)
        {
            // The prefab must carry a T, or GetComponent gives null and the activation loop below
            // throws.
            pool.Add(UnityEngine.Object.Instantiate(prefab, parent).GetComponent<T>());
        }
        foreach (T item in pool)
        {
            // Every kept item is activated again, including any the caller had hidden.
            item.gameObject.SetActive(true);
        }
    }

    #endregion

    #region Collections

    public static IEnumerable<T> GetValues<T>() where T : Enum
    {
        // Every declared name gives a value, so aliases repeat values, e.g. ETerrainType yields
        // Mineral twice because of OreVein.
        return (T[])Enum.GetValues(typeof(T));
    }

    public static void Shuffle<T>(List<T> list)
    {
        // Fisher-Yates: each position from the end swaps with a random index at or before it; the
        // int Range excludes its maximum, hence i + 1.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    public static T GetRandom<T>(this List<T> list, bool remove = false)
    {
        // An empty list throws, since Range(0, 0) gives 0 and index 0 does not exist.
        int index = UnityEngine.Random.Range(0, list.Count);
        T item = list[index];
        if (remove)
        {
            list.RemoveAt(index);
        }
        return item;
    }

    // Per-depth settings: a short array repeats its last value, an empty one gives the fallback.
    public static T GetElement<T>(IList<T> items, int index, T fallback = default)
    {
        if (items == null || items.Count == 0)
        {
            return fallback;
        }
        // Example: items {1, 2, 3} with index 5 give 3, with index -1 give 1.
        return items[Mathf.Clamp(index, 0, items.Count - 1)];
    }

    public static bool Contains<T>(this T[] items, T item)
    {
        return Array.IndexOf(items, item) >= 0;
    }

    public static int GetIndexOf<T>(this T[] items, T item)
    {
        return Array.IndexOf(items, item);
    }

    public static int GetIndexOf<T>(this List<T> list, Predicate<T> match)
    {
        return list.FindIndex(match);
    }

    public static T2 GetByValue1<T1, T2>(this IEnumerable<Set2<T1, T2>> items, T1 key)
    {
        foreach (Set2<T1, T2> item in items)
        {
            if (EqualityComparer<T1>.Default.Equals(item.value1, key))
            {
                return item.value2;
            }
        }
        // No match gives default(T2), which looks the same as a stored default value.
        return default;
    }

    public static void AddTo<T>(this List<Set2<T, int>> list, T key, int amount)
    {
        // Adds to an existing key or appends a new pair; Set2 is a struct, so the element is
        // replaced rather than edited in place.
        int index = list.FindIndex(s => EqualityComparer<T>.Default.Equals(s.value1, key));
        if (index < 0)
        {
            list.Add(new Set2<T, int>(key, amount));
        }
        else
        {
            list[index] = new Set2<T, int>(key, list[index].value2 + amount);
        }
    }

    // Orders the list as the config array does; items the config does not name go last, in their order.
    public static void SortWithConfig<T>(this List<T> list, T[] order)
    {
        SortWithConfig(list, item => item, order);
    }

    public static void SortWithConfig<T, K>(List<T> list, Func<T, K> key, K[] order)
    {
        // OrderBy is stable, so items with the same position, including every unlisted one at
        // int.MaxValue, keep their relative order.
        List<T> sorted = list.OrderBy(item =>
        {
            int index = Array.IndexOf(order, key(item));
            return index < 0 ? int.MaxValue : index;
        }).ToList();
        // Refills the same list so that callers holding it see the new order.
        list.Clear();
        list.AddRange(sorted);
    }

    // Picks the variant of a connected sprite set by its four-direction mask, "0101" -> 5.
    public static T GetConnectedObject<T>(this T[] items, string mask)
    {
        // The mask is read as binary, so four characters pick among 16 entries and items needs
        // that many.
        return items[Convert.ToInt32(mask, 2)];
    }

    public static T[,] NewArrayWithInitValue<T>(T value, int width, int height)
    {
        T[,] result = new T[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                result[x, y] = value;
            }
        }
        return result;
    }

    #endregion

    #region Matrices

    // Matrices are [column, row] with row 0 on top.
    public static T[,] RotateMatrixClockwise<T>(T[,] matrix)
    {
        int width = matrix.GetLength(0), height = matrix.GetLength(1);
        T[,] result = new T[height, width];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // Example: a matrix 3 wide and 2 high becomes 2 wide and 3 high, and the cell at
                // [0, 0] moves to [1, 0], the top right.
                result[height - 1 - y, x] = matrix[x, y];
            }
        }
        return result;
    }

    public static T[,] RotateMatrixCounterClockwise<T>(T[,] matrix)
    {
        int width = matrix.GetLength(0), height = matrix.GetLength(1);
        T[,] result = new T[height, width];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // Example: in a matrix 3 wide, [0, 0] moves to [0, 2], the bottom left of the
                // result.
                result[y, width - 1 - x] = matrix[x, y];
            }
        }
        return result;
    }

    public static T[,] FlipMatrixHorizontally<T>(T[,] matrix)
    {
        int width = matrix.GetLength(0), height = matrix.GetLength(1);
        T[,] result = new T[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // Left and right columns swap; rows stay put.
                result[width - 1 - x, y] = matrix[x, y];
            }
        }
        return result;
    }

    public static T[,] FlipMatrixVertically<T>(T[,] matrix)
    {
        int width = matrix.GetLength(0), height = matrix.GetLength(1);
        T[,] result = new T[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // Top and bottom rows swap; columns stay put.
                result[x, height - 1 - y] = matrix[x, y];
            }
        }
        return result;
    }

    #endregion
}
