using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A dynamic collection of items from prefab. <see cref="Normalize(int)"/> method can be used
/// to dynamically raise or decrease required number of items without re-initializing the entire collection.
/// </summary>
/// <typeparam name="T"></typeparam>
[Serializable]
public class PoolList<T> where T : Component
{
    [SerializeField] private T prefab;
    private Transform parent => prefab.transform.parent;
    /// <summary> 
    /// Number of active items in list.
    /// </summary>
    public int Count => list.Count;

    /// <summary>
    /// A collection of all items including inactive.
    /// </summary>
    public IEnumerable<T> All => list.Union(pool);

    /// <summary>
    /// Active item at the given index. The number of active items can be changed by calling <see cref="Normalize(int)"/> method.
    /// </summary>    
    /// <param name="index"></param>
    /// <returns></returns>
    public T this[int index] => list[index];

    /// <summary>
    /// List of items.
    /// </summary>
    private readonly List<T> list = new List<T>();

    /// <summary>
    /// Collection of unused items.
    /// </summary>
    private readonly Stack<T> pool = new Stack<T>();

    private bool inited = false;    // To keep track of the creation of the pool

    private void Init()
    {
        // Disable main prefab.
        if (prefab.gameObject.activeSelf) prefab.gameObject.SetActive(false);

        // Register the prefab into the stack as the only element
        pool.Push(prefab);

        inited = true;
    }

    /// <summary>
    /// Used by the pool to dinamically generate the required items only when needed
    /// </summary>   
    public void Normalize(int count)
    {
        if (!inited) Init();

        // If it asks a specific size of elements and actual size does not correspond, generate or destriy as needed
        if (list.Count != count)
        {
            if (list.Count < count)
            {
                for (int i = list.Count; i < count; i++)
                {
                    if (pool.Count > 0)
                    {
                        // If the stack has any available object, pop and append it
                        list.Add(pool.Pop());
                    }
                    else
                    {   // Otherwise, generate a new Object and append it
                        list.Add(GameObject.Instantiate(prefab, parent));
                    }

                    list[list.Count - 1].transform.SetAsLastSibling();
                    list[list.Count - 1].gameObject.SetActive(true);
                }
            }

            while (list.Count != count)
            {
                // Put back in the stack the all the elements in excess starting from the tail
                list[list.Count - 1].gameObject.SetActive(false);
                pool.Push(list[list.Count - 1]);
                list.RemoveAt(list.Count - 1);
            }
        }
    }

    /// <summary>
    /// Swaps from Top to Bottom the list items
    /// </summary>
    public void FirstToLast()
    {
        if (list.Count <= 1) return;    // Dont shuffle if there is nothing to shuffle

        list.Add(list[0]);
        list[0].transform.SetAsLastSibling();

        list.RemoveAt(0);
    }

    /// <summary>
    /// Swaps from Bottom to Top the list items
    /// </summary>
    public void LastToFirst()
    {
        if (list.Count <= 1) return;    // Dont swap if there is nothing to swap
        list.Insert(0, list[list.Count - 1]);
        list[0].transform.SetAsFirstSibling();
        list.RemoveAt(list.Count - 1);
    }
}
