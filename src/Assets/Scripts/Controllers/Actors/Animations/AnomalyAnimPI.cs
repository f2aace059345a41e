using System.Collections;
using UnityEngine;

/// <summary>
/// Animations handler that animates in <see cref="AnomalyData"/>.
/// </summary>
public class AnomalyAnimPI : AnimPI
{
    #region Constants
    private const float ANIMATION_SPEED = 8;
    private const float ANIMATION_PERIOD = 0.125f;
    #endregion

    #region Editor
    [SerializeField] private SpriteRenderer srStars;
    [SerializeField] private FrameAnimation faStars;
    [SerializeField] private SpriteRenderer srAnomaly;
    [SerializeField] private FrameAnimation faAnomaly;
    [SerializeField] private SoundInfo soundRevealing;
    [SerializeField] private SoundInfo soundCompletion;
    #endregion

    #region Properties
    public override string PoolId => "Anomaly";

    /// <summary>
    /// Active anomaly data.
    /// </summary>
    protected AnomalyData data;
    /// <summary>
    /// Anomaly static data.
    /// </summary>
    protected AnomalyInfo info;
    /// <summary>
    /// Local position of this item.
    /// </summary>
    protected Vector3 position;
    /// <summary>
    /// Sorting order Y positive based on location.
    /// </summary>
    protected int sortingOrder;
    /// <summary>
    /// Z calculated for diagonal order based on location.
    /// </summary>
    protected float sortingZ;

    /// <summary>
    /// Original material array used by the anomaly sprite. Cached here to avoid garbage by re-accessing.
    /// </summary>
    private Material[] materials;

    protected virtual Vector3 WorldCenterPosition => transform.position + new Vector3(16, 16);
    #endregion
    #region Init

    public virtual void Init(AnomalyData data)
    {
        this.data = data;
        info = DataManager.Instance.GetAnomalyData(data.type);

        // set anim instance position
        HelperTools.SetDepthLayerToAll(gameObject, data.location.z);
        Location dimension = GameManager.Instance.CurrentLevel.Dimension;
        sortingOrder = HelperTools.SortingOrderY_Positive(data.location, dimension);
        srStars.sortingOrder =
        srAnomaly.sortingOrder = sortingOrder;

        sortingZ = (dimension.x - data.location.x) * 0.32f;

        srStars.transform.localPosition = new Vector3(0, 0, sortingZ - 0.01f);
        srAnomaly.transform.localPosition = new Vector3(0, 0, sortingZ);

        // Cache materials to avoid garbage by re-caching later
        materials = srAnomaly.materials;

        transform.localPosition = position;

        SetColorAlpha(1);
        srStars.enabled = false;
        srAnomaly.enabled = false;

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Take the materials of the tile obj and assign them to the anomaly sprites
    /// </summary>
    public void SetMaterial(Material[] material)
    {
        srStars.materials = material;
        srAnomaly.materials = material;
    }

    /// <summary>
    /// Apply color tint based on underground depth alpha.
    /// </summary>
    public void SetColorAlpha(float alpha)
    {
        Color color = (data.location.z == 0) ? Color.white : info.animInfos.undergroundTint;
        color.a = alpha;

        srStars.color = new Color(1, 1, 1, alpha);
        srAnomaly.color = color;
    }

    public override void Kill()
    {
        // clear data
        data = null;
        info = null;

        // Apply the original cached material
        SetMaterial(materials);

        // Clear local cached materials
        materials = null;

        base.Kill();
    }

    #endregion
    #region Animations

    /// <summary>
    /// This method will be called to animate the revealing of an undiscovered Anomaly on a tile
    /// </summary>
    public void Anim_Reveal(float delay = 0, bool addToQueue = true)
    {
        // Add appearing animation into queue
        PlayAnim(new Data(true, delay, () =>
        {
            animCor = GameManager.Instance.CoroutineStart(AnimCor_Reveal());
        }), addToQueue);
    }
    /// <summary>
    /// Coroutine responsible of animating anomaly appearing on a tile
    /// </summary>
    IEnumerator AnimCor_Reveal()
    {
        yield return new WaitForEndOfFrame();
        SoundManager.Play(soundRevealing, 0, false);
        srStars.enabled = true;
        faStars.PlaySingle(srStars, info.animInfos.Stars_Start, ANIMATION_SPEED);
        srAnomaly.enabled = false;
        // Wait until half of the animation has finished
        yield return new WaitForSeconds(info.animInfos.Stars_Start.Length * ANIMATION_PERIOD * 0.5f);
        srAnomaly.enabled = true;
        if (info.animInfos.isLoopingAnimation)
        {
            faAnomaly.PlayLoop(srAnomaly, info.animInfos.Idle, ANIMATION_SPEED);
        }
        else
        {
            faAnomaly.SpriteRenderer.sprite = info.animInfos.GetSprite(info.animInfos.Idle, data.location);
        }
        yield return new WaitForSeconds(info.animInfos.Stars_Start.Length * ANIMATION_PERIOD * 0.5f);
        faStars.PlayLoop(srStars, info.animInfos.Stars_Idle, ANIMATION_SPEED);
        animating = false;
    }
    /// <summary>
    /// This method will be called to trigger the "Idle" Anomaly animation when a Tile is idle
    /// </summary>
    public void Anim_Idle(float delay = 0, bool addToQueue = true)
    {
        PlayAnim(new Data(false, delay, () =>
        {
            if (!srStars.enabled)
            {
                srStars.enabled = true;
                faStars.PlayLoop(srStars, info.animInfos.Stars_Idle, ANIMATION_SPEED);
            }
            srAnomaly.enabled = true;
            if (info.animInfos.isLoopingAnimation)
            {
                faAnomaly.PlayLoop(srAnomaly, info.animInfos.Idle, ANIMATION_SPEED);
            }
            else
            {
                faAnomaly.SpriteRenderer.sprite = info.animInfos.GetSprite(info.animInfos.Idle, data.location);
            }
        }), addToQueue);
    }
    /// <summary>
    /// This method will be called to trigger the "In Research" Anomaly animation
    /// </summary>
    public void Anim_InResearch(float delay = 0, bool addToQueue = true)
    {
        PlayAnim(new Data(false, delay, () =>
        {
            if (!srStars.enabled)
            {
                srStars.enabled = true;
                faStars.PlayLoop(srStars, info.animInfos.Stars_Idle, ANIMATION_SPEED);
            }
            srAnomaly.enabled = true;
            if (info.animInfos.isLoopingAnimation)
            {
                faAnomaly.PlayLoop(srAnomaly, info.animInfos.InResearch, ANIMATION_SPEED);
            }
            else
            {
                faAnomaly.SpriteRenderer.sprite = info.animInfos.GetSprite(info.animInfos.InResearch, data.location);
            }
        }), addToQueue);
    }
    /// <summary>
    /// This method will be called to trigger the "Research complete" Anomaly animation.
    /// Don't forget that after this animation, the Anomaly will disappear !
    /// </summary>
    public void Anim_ResearchComplete(float delay = 0, bool addToQueue = true)
    {
        PlayAnim(new Data(true, delay, () =>
        {
            animCor = GameManager.Instance.CoroutineStart(AnimCor_ResearchComplete());
        }), addToQueue);
    }
    /// <summary>
    /// Coroutine responsible of animating the research complete Anomaly animation
    /// </summary>
    IEnumerator AnimCor_ResearchComplete()
    {
        SoundManager.Play(soundCompletion, 0, false);
        srStars.enabled = true;
        faStars.PlaySingle(srStars, info.animInfos.Stars_End, ANIMATION_SPEED);

        srAnomaly.enabled = true;
        if (info.animInfos.isLoopingAnimation)
        {
            faAnomaly.PlayLoop(srAnomaly, info.animInfos.Idle, ANIMATION_SPEED);
        }
        else
        {
            faAnomaly.SpriteRenderer.sprite = info.animInfos.GetSprite(info.animInfos.Idle, data.location);
        }

        yield return new WaitForSeconds(info.animInfos.Stars_End.Length * ANIMATION_PERIOD * 0.5f);
        faAnomaly.StopLoop();
        srAnomaly.enabled = false;

        yield return new WaitForSeconds(info.animInfos.Stars_End.Length * ANIMATION_PERIOD * 0.5f);

        if (data.researchPoints >= info.pointsToResearch)
        {
            // Add reward resources
            AnomalyInfo.Reward reward = data.reward;
            GameManager.Instance.AnimationController.SpawnResourceAnimation(WorldCenterPosition, reward.resourceType, reward.amount, (n) =>
            {
                GameManager.Instance.PlayData.AddResource(reward.resourceType, n, false);
                SoundPlayer.Instance.PlaySound(EUISoundType.GotResource);
            });

            yield return new WaitForSeconds(1);
        }

        animating = false;
    }
    #endregion

    /// <summary>
    /// Returns animation time for when research is complete for latest timed callbacks.
    /// </summary>
    public static float AnimTime_ResearchComplete(EAnomalyType anomalyType)
    {
        // When complete
        return (DataManager.Instance.GetAnomalyData(anomalyType).animInfos.Stars_End.Length * ANIMATION_PERIOD) + 1;
    }
}
