using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Animation container for transit animations that arrive at and depart from a location,
/// optionally spawning resource animations.
/// </summary>
public abstract class TransitAnimPI : AnimPI
{
    #region Procedures
    /// <summary>
    /// Sorting order Y layer.
    /// </summary>
    protected int sortingOrder;
    /// <summary>
    /// Sorting order Z layer.
    /// </summary>
    protected float sortingZ;
    /// <summary>
    /// Location of this item.
    /// </summary>
    protected Location location;
    /// <summary>
    /// Local position position inside the parent.
    /// </summary>
    protected Vector3 position;

    public abstract void EnableRenderer(bool enable);
    protected abstract IEnumerator AnimCor_Arrive();
    protected abstract IEnumerator AnimCor_Depart();

    public abstract float AnimTime_Arrive { get; }
    public abstract float AnimTime_Depart { get; }
    #endregion
    #region Properties
    protected virtual Vector3 WorldCenterPosition => transform.position;
    public Location Location => location;
    public float AnimTime => AnimTime_Arrive + AnimTime_Depart;
    #endregion

    #region Init

    public virtual void Init(Location location, Material[] material)
    {
        HelperTools.SetDepthLayerToAll(gameObject, location.z);
        Location dimension = GameManager.Instance.CurrentLevel.Dimension;
        sortingOrder = HelperTools.SortingOrderY_Positive(location, dimension);
        sortingZ = (dimension.x - location.x) * 0.32f;

        this.location = location;
        position = location.ToWorldCoordinates();

        gameObject.SetActive(true);
    }
    #endregion

    #region Animations

    /// <summary>
    /// Queues renderer enabling animation.
    /// </summary>
    public void Anim_EnableRenderer(bool enable, float delay = 0, bool addToQueue = true)
    {
        PlayAnim(new Data(false, delay, () =>
        {
            EnableRenderer(enable);
        }), addToQueue);
    }

    /// <summary>
    /// Queues <see cref="AnimCor_Arrive"/> coroutine.
    /// </summary>
    public void Anim_Arrive(float delay = 0, bool addToQueue = true)
    {
        PlayAnim(new Data(true, delay, () =>
        {
            StartCoroutine(AnimCor_Arrive());
        }), addToQueue);
    }

    /// <summary>
    /// Queues <see cref="AnimCor_Depart"/> coroutine.
    /// </summary>
    public void Anim_Depart(float delay = 0, bool addToQueue = true)
    {
        PlayAnim(new Data(true, delay, () =>
        {
            StartCoroutine(AnimCor_Depart());
        }), addToQueue);
    }

    /// <summary>
    /// Queues resource flying animation.
    /// </summary>
    public void Anim_Resources(EResourceType resourceType, int resourceNum, UnityAction<int> addResourcesCallback, float delay = 0, bool addToQueue = true)
    {
        if (resourceNum <= 0) return;

        PlayAnim(new Data(false, delay, () =>
        {
            GameManager.Instance.AnimationController.SpawnResourceAnimation(WorldCenterPosition, resourceType, resourceNum, addResourcesCallback);
        }), addToQueue);
    }
    /// <summary>
    /// Starts waiting coroutine that animates a resource when complete.
    /// </summary>
    public void AnimSingle_Resources(EResourceType resourceType, int resourceNum, UnityAction<int> addResourcesCallback, float delay)
    {
        StartCoroutine(AnimSingleCor_Resources(resourceType, resourceNum, addResourcesCallback, delay));
    }
    IEnumerator AnimSingleCor_Resources(EResourceType resourceType, int resourceNum, UnityAction<int> addResourcesCallback, float delay)
    {
        yield return new WaitForSeconds(delay);
        GameManager.Instance.AnimationController.SpawnResourceAnimation(WorldCenterPosition, resourceType, resourceNum, addResourcesCallback);
    }
    #endregion
    #region Util
    /// <summary>
    /// Returns a random float.
    /// </summary>
    /// <param name="t">Upper limit.</param>
    protected float Rand(float t) { return Random.Range(0f, t); }
    /// <summary>
    /// Returns a random float from a mirrored range.
    /// </summary>
    /// <param name="t">Mirrored limit.</param>
    protected float RandMirror(float t) { return Random.Range(-t, t); }
    /// <summary>
    /// Returns a value with an added random offset.
    /// </summary>
    protected float RandOffset(float t, float offset) { return t - offset + Random.Range(-offset, offset); }
    #endregion
}
