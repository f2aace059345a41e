using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A sub pool that doesn't have scene-dependency. This pool should be able to rebuild itself for every
/// scene-unloading occurs.
/// </summary>
public class SubPool
{
    private Transform parent;
    private GameObject prefab;

    /// <summary>
    /// Collection of inactive elements.
    /// </summary>
    private Stack<GameObject> elements = new Stack<GameObject>();

    /// <summary>
    /// Constructor that takes the parent, prefab initial size.
    /// </summary>
    public SubPool(Transform parent, GameObject prefab, int initCount)
    {
        // set local fields
        this.parent = parent;
        this.prefab = prefab;

        // populate list with init count number of items
        for (int i = 0; i < initCount; i++)
        {
            elements.Push(NewItem());
        }
    }

    /// <summary>
    /// Destroys all instantiated objects in collection and clears it.
    /// This is mainly used to clean up when closing game-play scene.
    /// </summary>
    public void Kill()
    {
        while (elements.Count > 0)
        {
            Transform item = elements.Pop().transform;
            GameObject.Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// Instantiates new item from prefab.
    /// </summary>
    private GameObject NewItem()
    {
        GameObject item = GameObject.Instantiate(prefab, parent);
        item.SetActive(false);

        return item;
    }

    /// <summary>
    /// Gets the last element in collection. If collection is empty, new item is created and returned.
    /// </summary>
    public GameObject Get()
    {
        return elements.Count > 0 ? elements.Pop() : NewItem();
    }

    /// <summary>
    /// Sets item to in-active and add to collection.
    /// </summary>
    public void Set(GameObject item, bool resetParent)
    {
        if (resetParent) item.transform.SetParent(parent);
        if (item.activeSelf) item.SetActive(false);

        elements.Push(item);
    }
}
