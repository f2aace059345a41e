using System;
using UnityEngine;

/// <summary>
/// Populates <see cref="Pool"/> with required prefabs.
/// </summary>
public class PoolRegister : MonoBehaviour
{
    [SerializeField] private PoolInfo[] pools;

    void Awake()
    {
        foreach (PoolInfo pool in pools)
        {
            Pool.Register(pool.Id, pool.parent == null ? transform : pool.parent, pool.prefab, pool.initCount);
        }
    }

    void OnDestroy()
    {
        foreach (PoolInfo pool in pools)
        {
            Pool.Unregister(pool.Id);
        }
    }

    /// <summary>
    /// Data container that can be used to assign an item to <see cref="Pool"/>.
    /// </summary>
    [Serializable]
    public class PoolInfo
    {
        /// <summary>
        /// Unique key to <see cref="Pool"/>.
        /// </summary>
        public string id;
        /// <summary>
        /// Automatically generated id based on <see cref="id"/> or <see cref="prefab"/> name.
        /// </summary>
        public string Id
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(id))
                    return id;
                else
                    return prefab.name;
            }
        }
        /// <summary>
        /// Parent to register to. If null, this <see cref="PoolRegister"/> transform will be used.
        /// </summary>
        public Transform parent;
        /// <summary>
        /// Prefab this item will be instantiating from.
        /// </summary>
        public GameObject prefab;
        /// <summary>
        /// Number of instances to instantiate on registration.
        /// </summary>
        public int initCount;
    }
}
