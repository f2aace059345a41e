/*
 * Drops a parachute and a crate onto a location and later removes the crate, using two coroutines
 * that drive frame-by-frame sprite animations. Init must run first. It sets sorting, depth,
 * materials and the resource icon text, then hides both renderers. The arrive coroutine waits,
 * slides the object in from an offset built from fallingOffset and fallingOffsetBox, loops the
 * fall frames, closes the crate and pops the icons in. The depart coroutine shrinks the icons,
 * plays the crate hide frames and hides everything.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class TransitAnimPI_FallingCargo : TransitAnimPI
{
    /// <summary>
    /// Frames per second for every FrameAnimation call in this class. ANIMATION_PERIOD is its
    /// reciprocal, so an array of n sprites lasts n * 0.125 s; 8 frames take 1 s.
    /// </summary>
    private const float ANIMATION_SPEED = 8f;        // æ¯ç§å¸§æ•°
    private const float ANIMATION_PERIOD = 1f / ANIMATION_SPEED; // å¸§é—´éš”

    // å±æ€§ä¸å­—æ®µ

    // Spriteæ¸²æŸ“
    [SerializeField] private SpriteRenderer srParachute;
    [SerializeField] private FrameAnimation faParachute;
    [SerializeField] private Sprite[] spParachuteShow;
    [SerializeField] private Sprite[] spParachuteFall;
    [SerializeField] private Sprite[] spParachuteHide;
    [SerializeField] private SpriteRenderer srCargo;
    [SerializeField] private FrameAnimation faCargo;
    [SerializeField] private Sprite[] spCargoShow;
    [SerializeField] private Sprite[] spCargoFall;
    [SerializeField] private Sprite[] spCargoClose;
    [SerializeField] private Sprite[] spCargoHide;
    [SerializeField] private TextMeshPro tResourceIcons;

    // è½ä¸è®¾å®š
    [SerializeField] private Vector3 fallingOffset;
    [SerializeField] private Vector3 fallingOffsetBox;   // éæºåç§»ç©ºé´
    [SerializeField, Min(0f)] private float fallingTime;                   // è½ä¸æ¶é´
    [SerializeField, Min(0f)] private float randomDeltaTime;               // é¨æºéæ ·æ¶é´
    /// <summary>
    /// Fall time for the longest offset, fallingOffset + fallingOffsetBox. Init sets it, and only
    /// AnimTime_Arrive reads it.
    /// </summary>
    private float maxFallingTime;

    // é³æ
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private SoundInfo soundArrive;

    public override string PoolId => "FallingCargo";

    public void Init(Location location, EResourceType[] resourceTypes, Material[] material)
    {
        Init(location, material);
        // Duration scales with path length. With fallingOffset (0,4,0), fallingOffsetBox (3,0,0)
        // and fallingTime 2, the magnitudes are 5 and 4, giving 2 * 5/4 = 2.5 s.
        maxFallingTime = fallingTime * ((fallingOffset + fallingOffsetBox).magnitude / fallingOffset.magnitude);

        // å±æ§åå§å
        srParachute.sortingOrder = sortingOrder;
        srCargo.sortingOrder = sortingOrder;
        // The parachute sits 0.01 lower in z than the cargo, so the two sprites never share a
        // depth at the same sorting order.
        srParachute.transform.localPosition = new Vector3(srParachute.transform.localPosition.x, srParachute.transform.localPosition.y, sortingZ - 0.01f);
        srCargo.transform.localPosition = new Vector3(srCargo.transform.localPosition.x, srCargo.transform.localPosition.y, sortingZ);

        SetResourceIcons(resourceTypes);
        // The icons stay inactive until ShowResourceIcons runs at the end of the arrival.
        tResourceIcons.gameObject.SetActive(false);

        // æ¸²æå¨
        srParachute.materials = material;
        srCargo.materials = material;
        // Both renderers start hidden; AnimCor_Arrive enables them after its delay.
        EnableRenderer(false);
    }

    public override void EnableRenderer(bool enable)
    {
        srParachute.enabled = enable;
        srCargo.enabled = enable;
    }

    public override float AnimTime_Arrive
    {
        // Adds randomDeltaTime, maxFallingTime and the crate-closing frames. For example, 0.5 +
        // 2.5 + 8 * 0.125 = 4 s.
        get { return randomDeltaTime + maxFallingTime + spCargoClose.Length * ANIMATION_PERIOD; }
    }
    protected override IEnumerator AnimCor_Arrive()
    {
        EnableRenderer(false);

        yield return new WaitForSeconds(Rand(randomDeltaTime));
        EnableRenderer(true);

        // The landing point is position shifted by (16,16). The start is off * 32 away from it,
        // and the tween time uses the same length ratio as maxFallingTime.
        var pos = new Vector3(position.x + 16f, position.y + 16f, position.z);
        var off = fallingOffset + new Vector3(RandMirror(fallingOffsetBox.x), Rand(fallingOffsetBox.y), 0f);
        var offTime = fallingTime * off.magnitude / fallingOffset.magnitude;

        transform.localPosition = pos + off * 32f;
        transform.LeanMoveLocal(pos, offTime);
        srParachute.sprite = null;
        srCargo.sprite = null;
        faParachute.PlaySingle(srParachute, spParachuteShow, ANIMATION_SPEED);
        faCargo.PlaySingle(srCargo, spCargoShow, ANIMATION_SPEED);
        yield return new WaitForSeconds(spParachuteShow.Length * ANIMATION_PERIOD);

        faParachute.PlayLoop(srParachute, spParachuteFall, ANIMATION_SPEED);
        faCargo.PlayLoop(srCargo, spCargoFall, ANIMATION_SPEED);
        // This wait makes the arrival sound start 1 s before the move reaches pos, because the
        // show frames already used part of offTime.
        yield return new WaitForSeconds(offTime - spParachuteShow.Length * ANIMATION_PERIOD - 1f);
        SoundManager.Play(soundArrive, audioSource, false);
        yield return new WaitForSeconds(1f);
        faParachute.PlaySingle(srParachute, spParachuteHide, ANIMATION_SPEED);
        faCargo.PlaySingle(srCargo, spCargoClose, ANIMATION_SPEED);
        yield return new WaitForSeconds(spCargoClose.Length * ANIMATION_PERIOD);
        // Stopping the loop and forcing the last close sprite leaves the crate on its final closed
        // frame.
        faCargo.StopLoop();
        srCargo.sprite = spCargoClose[spCargoClose.Length - 1];

        ShowResourceIcons();
        animating = false;
    }

    public override float AnimTime_Depart
    {
        get { return randomDeltaTime + spCargoHide.Length * ANIMATION_PERIOD; }
    }
    protected override IEnumerator AnimCor_Depart()
    {
        yield return new WaitForSeconds(Rand(randomDeltaTime));
        // Starts the 1 s icon shrink. The 1 s wait that follows lets it finish before the crate
        // hide frames play.
        HideResourceIcons();

        yield return new WaitForSeconds(1f);
        faCargo.PlaySingle(srCargo, spCargoHide, ANIMATION_SPEED);
        yield return new WaitForSeconds(spCargoHide.Length * ANIMATION_PERIOD);

        EnableRenderer(false);
        animating = false;
    }

    void SetResourceIcons(params EResourceType[] types)
    {
        tResourceIcons.text = string.Empty;
        foreach (var tp in types)
        {
            // Each type becomes a TextMeshPro sprite tag holding its lowercased enum name. An
            // empty array leaves the text empty, and ShowResourceIcons then does nothing.
            tResourceIcons.text += $"<sprite name={tp.ToString().ToLower()}>";
        }
    }
    void ShowResourceIcons()
    {
        if (string.IsNullOrWhiteSpace(tResourceIcons.text))
        {
            return;
        }

        tResourceIcons.gameObject.SetActive(true);
        tResourceIcons.transform.localScale = Vector3.zero;
        // Scales the icons from zero to one over 1 s with an overshooting ease-out.
        tResourceIcons.transform.LeanScale(Vector3.one, 1f).setEaseOutBack();
    }
    void HideResourceIcons()
    {
        // Skips the tween when the icons were never shown. Otherwise they shrink to zero and are
        // deactivated once the tween completes.
        if (!tResourceIcons.gameObject.activeSelf)
        {
            return;
        }

        tResourceIcons.transform.localScale = Vector3.one;
        tResourceIcons.transform.LeanScale(Vector3.zero, 1f).setOnComplete(() => tResourceIcons.gameObject.SetActive(false));
    }
}
