using System.Collections;
using UnityEngine;

/// <summary>
/// Animation handler that's responsible for animating tile effects e.g. a smoke effect.
/// </summary>
public class TileFXAnimPI : AnimPI
{
    #region Constants
    private const float ANIMATION_SPEED = 8;
    private const float ANIMATION_PERIOD = 0.125f;
    #endregion

    #region Editor
    [SerializeField] private SpriteRenderer sprite;
    [SerializeField] private FrameAnimation frameAnim;

    #endregion

    #region Properties
    public override string PoolId => Pool.ID_TileFX;

    [SerializeField] private Sprite[] smokeSprites;
    private Location location;
    protected Vector3 position;
    #endregion

    #region Init
    /// <summary>
    /// Sets animation position and materials.
    /// </summary>
    public void Init(Location location, Material[] material)
    {
        this.location = location;
        position = location.ToWorldCoordinates();

        // set position inside the parent
        transform.localPosition = position;

        // set tile materials to the effect sprite
        sprite.materials = material;

        // activate the effect
        gameObject.SetActive(true);

    }
    #endregion

    #region Animations

    /// <summary>
    /// Queues smoke effect animation for facility destruction animation.
    /// </summary>
    public void Anim_Smoke(float delay = 0, bool addToQueue = true)
    {
        PlayAnim(new Data(true, delay, () =>
        {
            StartCoroutine(AnimCor_Smoke());
        }), addToQueue);
    }

    /// <summary>
    /// Enables smoke effect sprite renderer and play animation for its length.
    /// </summary>
    IEnumerator AnimCor_Smoke()
    {
        sprite.enabled = true;
        frameAnim.PlaySingle(sprite, smokeSprites, ANIMATION_SPEED);
        yield return new WaitForSeconds(smokeSprites.Length * ANIMATION_PERIOD);
        animating = false;
    }
    #endregion
}
