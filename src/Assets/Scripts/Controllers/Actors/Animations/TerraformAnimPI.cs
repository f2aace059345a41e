using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Animation handler that's responsible for animating a falling terraforming effect.
/// </summary>
public class TerraformAnimPI : AnimPI
{
    #region Constants
    private const float ANIMATION_SPEED = 8;
    private const float ANIMATION_PERIOD = 0.125f;
    #endregion

    #region Editor
    [SerializeField] private SpriteRenderer mainSR;
    [SerializeField] private FrameAnimation mainFA;
    [SerializeField] private SpriteRenderer backSR;
    [SerializeField] private FrameAnimation backFA;
    #endregion

    #region Properties
    public override string PoolId => Pool.ID_TerraformAnim;
    #endregion
    #region Init
    /// <summary>
    /// Sets animation sprites sorting orders and materials.
    /// </summary>
    public void Init(int orderMain, int orderBack, Material[] material)
    {
        // set sprite sorting orders
        mainSR.sortingOrder = orderMain;
        backSR.sortingOrder = orderBack;

        // set tile materials to impact animation
        mainSR.materials =
        backSR.materials = material;
    }
    #endregion

    #region Animations

    /// <summary>
    /// Queues terraform falling-in animation and callback to be invoked shortly after it starts.
    /// This is the moment a tile would be swapped here.
    /// </summary>
    public void Anim_Terraform(TerraformAnimInfo animInfo, UnityAction onSwap, float delay = 0, bool addToQueue = true)
    {
        PlayAnim(new Data(true, delay, () =>
        {
            GameManager.Instance.CoroutineStart(AnimCor_Terraform(animInfo, onSwap));
        }), addToQueue);
    }
    /// <summary>
    /// Animating coroutine. Invokes callback after half a second and waits until animation is complete.
    /// </summary>
    IEnumerator AnimCor_Terraform(TerraformAnimInfo animInfo, UnityAction onSwap)
    {
        mainSR.enabled = true;
        mainFA.PlaySingle(mainSR, animInfo.Main, ANIMATION_SPEED);
        backSR.enabled = true;
        backFA.PlaySingle(backSR, animInfo.Back, ANIMATION_SPEED);

        yield return new WaitForSeconds(0.5f);
        onSwap?.Invoke();

        yield return new WaitForSeconds((animInfo.Main.Length - 4) * ANIMATION_PERIOD);
        animating = false;
    }
    #endregion
}
