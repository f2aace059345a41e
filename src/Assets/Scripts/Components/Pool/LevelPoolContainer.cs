using System;
using UnityEngine;

/// <summary>
/// Single delegated instance of a item in the <see cref="Pool"/> system.
/// These instances should only hold one item at a time and is specifically tuned
/// for usage in stacking containters such as the <see cref="ModalDialogView"/>.
/// </summary>
/// <typeparam name="T">The type needs to be a <see cref="Component"/> attached to the instance that's being fetched via <see cref="Pool.Get{T}(string)"/>.</typeparam>
public class LevelPoolContainer<T> where T : Component
{
    /// <summary>
    /// The id of the pool that's to be used to fetch item from.
    /// </summary>
    public string Id { get; private set; }
    private const bool PARENT_SET = true;
    private const bool PARENT_RESET = true;
    private T item;
    /// <summary>
    /// Checks if there's an active item.
    /// </summary>
    public bool HasItem { get; private set; }
    /// <summary>
    /// Parent of <see cref="item"/> when added to the hierarchy.
    /// This may be set in <see cref="Init(Transform, Vector3, Action{T}, Action{T})"/>.
    /// </summary>
    private Transform parent;
    /// <summary>
    /// Local position offset of <see cref="item"/>.
    /// </summary>
    private Vector3 offset;
    /// <summary>
    /// Callback for when <see cref="Pool.Get(string)"/> is called.
    /// </summary>
    private Action<T> onGet;
    /// <summary>
    /// Callback for when <see cref="Pool.Set(string, GameObject, bool)"/> is called.
    /// </summary>
    private Action<T> onSet;
    /// <summary>
    /// Gets the item held by this instance or gets the item via <see cref="Activate(bool)"/>.
    /// </summary>
    public T Item
    {
        get
        {
            if (!HasItem) Activate(true);
            return item;
        }
    }

    /// <summary>
    /// Sets the id and other default variables and does not do anything else.
    /// </summary>
    /// <param name="id">Id of the item pool.</param>
    public LevelPoolContainer(string id)
    {
        Id = id;
    }
    /// <summary>
    /// Initializes various scene-independed variables needed to keep the gameplay working.
    /// </summary>
    /// <param name="parent">Parent of the item.</param>
    /// <param name="offset">Local position of the item.</param>
    /// <param name="onGet">An action invoked when item is gotten <see cref="Activate(bool)"/>.</param>
    /// <param name="onSet">An action that is invoked when item is put back to <see cref="Pool"/> via <see cref="Activate(bool)"/>.</param>
    public void Init(Transform parent, Vector3 offset, Action<T> onGet = null, Action<T> onSet = null)
    {
        this.parent = parent;
        this.offset = offset;
        this.onGet = onGet;
        this.onSet = onSet;
    }
    /// <summary>
    /// Gets or sets the item.
    /// </summary>
    /// <param name="activate">If true, the item is fetched from <see cref="Pool"/>. If false, the item is returned to <see cref="Pool"/>.</param>
    public void Activate(bool activate)
    {
        if (activate && !HasItem)
        {
            item = Pool.Get<T>(Id);
            item.transform.SetParent(parent);

            OnGet();

            HasItem = true;
        }
        else if (!activate && HasItem)
        {
            OnSet();

            Pool.Set(Id, item.gameObject, PARENT_SET);
            item = null;

            HasItem = false;
        }
    }
    /// <summary>
    /// Called from <see cref="Activate(bool)"/>.
    /// In case of child is a container of multiple materials, use this method to revert repositioning and disabling.
    /// </summary>
    private void OnGet()
    {
        item.gameObject.SetActive(true);
        item.transform.localPosition = offset;
        onGet?.Invoke(item);
    }
    /// <summary>
    /// Called from <see cref="Activate(bool)"/>.
    /// In case of child is a container of multiple materials, use this method to revert repositioning and disabling (# ex: ModalDialogView)
    /// </summary>
    private void OnSet()
    {
        // load from delegate
        onSet?.Invoke(item);

        // load if interface exists
        (item as ILevelPoolItem)?.OnDeactivateLPC();
    }
}
