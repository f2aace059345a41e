/*
 * Flies a ship in to a location, lands it in two stages, and later plays a lift-off before hiding
 * it. The sprite set comes from one SpaceShipAnimInfo entry picked in Init. Init must run before
 * either coroutine: it picks the entry, computes maxFlyTime, sets sorting and depth, and hides the
 * renderer. While airborne the ship sorts 1000 above its base order; it drops back once the
 * descent starts.
 */
using System.Collections;
using UnityEngine;

public class TransitAnimPI_Terraform : TransitAnimPI
{
    private const float ANIMATION_SPEED = 8f;        // æ¯ç§å¸§æ•°
    private const float ANIMATION_PERIOD = 1f / ANIMATION_SPEED; // å¸§é—´éš”

    // å±æ€§ä¸å­—æ®µ

    // Spriteæ¸²æŸ“
    [SerializeField] private SpaceShipAnimInfo[] animInfo;
    [SerializeField] private SpriteRenderer srShip;
    [SerializeField] private FrameAnimation faShip;

    // é£è¡è®¾å®š
    [SerializeField] private float flyTime = 3f;
    [SerializeField] private Vector3 flyOffset;
    [SerializeField] private Vector3 flyOffsetBox;   // éæºåç§»ç©ºé´
    [SerializeField] private float landingTime = 0.8f;                          // é»èææ¶é´
    [SerializeField, Min(0f)] private float randomDeltaTime;             // é¨æºéæ ·æ¶é´

    // é³æ
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private SoundInfo soundArrive;
    [SerializeField] private SoundInfo soundArriveDrop;
    [SerializeField] private SoundInfo soundLoop;

    private int infoId;
    private float maxFlyTime;
    /// <summary>
    /// Every frame array below is read through this entry, so both AnimTime values depend on the
    /// entry Init picked.
    /// </summary>
    private SpaceShipAnimInfo sprites => animInfo[infoId];
    protected override Vector3 WorldCenterPosition => transform.position + new Vector3(16f, 16f);

    public override string PoolId => "FallingTerraform";

    public override void Init(Location location, Material[] material)
    {
        base.Init(location, material);
        // flyTime is multiplied by the ratio of the magnitude of flyOffset + flyOffsetBox to that
        // of flyOffset, the same scaling the arrival applies to its sampled offset.
        maxFlyTime = flyTime * ((flyOffset + flyOffsetBox).magnitude / flyOffset.magnitude);

        // ä¸´æ¶ä»£ç 
        infoId = Random.Range(0, animInfo.Length);

        // å±æ§åå§å
        srShip.sortingOrder = sortingOrder + 1000;
        srShip.transform.localPosition = new Vector3(srShip.transform.localPosition.x, srShip.transform.localPosition.y, sortingZ - 0.18f);

        // æ¸²æå¨
        srShip.materials = material;
        EnableRenderer(false);
    }

    public override void EnableRenderer(bool enable)
    {
        srShip.enabled = enable;
    }

    public override float AnimTime_Arrive
    {
        get { return randomDeltaTime + maxFlyTime + landingTime + sprites.Landing.Length * ANIMATION_PERIOD; }
    }
    protected override IEnumerator AnimCor_Arrive()
    {
        EnableRenderer(false);

        yield return new WaitForSeconds(Rand(randomDeltaTime));
        EnableRenderer(true);

        SoundManager.Play(soundLoop, audioSource, false);
        srShip.sortingOrder = sortingOrder + 1000;

        // é«ç©ºé¸ç
        Vector3 pos = position + Vector3.up * 32f;
        Vector3 off = flyOffset + new Vector3(RandMirror(flyOffsetBox.x), Rand(flyOffsetBox.y), 0f);
        float offTime = flyTime * off.magnitude / flyOffset.magnitude;

        transform.localPosition = pos + off * 32f;
        transform.LeanMoveLocal(pos, offTime).setEaseInOutCubic();
        faShip.PlaySingle(srShip, sprites.Accelerating, ANIMATION_SPEED);
        yield return new WaitForSeconds(sprites.Accelerating.Length * ANIMATION_PERIOD);

        //æ¬éª¤åéæ¿å¾æºä½
        faShip.PlayLoop(srShip, sprites.Flying, ANIMATION_SPEED);
        // The flying loop fills the rest of offTime, so the decelerating frames end as the eased
        // tween arrives. With offTime 3 and 4 accelerating plus 4 decelerating frames, the loop
        // runs for 2 s.
        yield return
            new WaitForSeconds(offTime - (sprites.Accelerating.Length + sprites.Decelerating.Length) * ANIMATION_PERIOD);
        faShip.PlaySingle(srShip, sprites.Decelerating, ANIMATION_SPEED);
        yield return new WaitForSeconds(sprites.Decelerating.Length * ANIMATION_PERIOD);

        SoundManager.Play(soundArrive, audioSource, false);
        SoundManager.Play(soundArriveDrop, audioSource, true);

        //é»èææ¶é´
        srShip.sortingOrder = sortingOrder;
        // The first descent goes to 3.2 units above the location (32 * 0.1) over landingTime, now
        // at the base sorting order.
        pos = position + Vector3.up * 32f * 0.1f;
        transform.LeanMoveLocal(pos, landingTime);
        faShip.PlayLoop(srShip, sprites.LandingLoop, ANIMATION_SPEED);
        yield return new WaitForSeconds(landingTime);

        //æ¬éª¤åå¨é»èæä½
        pos = position;
        // Touchdown plays Landing at double speed over half its normal time, so 8 frames take 0.5
        // s, and the move lasts the same time.
        transform.LeanMoveLocal(pos, sprites.Landing.Length * ANIMATION_PERIOD * 0.5f).setEaseOutQuad();
        faShip.PlaySingle(srShip, sprites.Landing, ANIMATION_SPEED * 2f);
        yield return new WaitForSeconds(sprites.Landing.Length * ANIMATION_PERIOD * 0.5f);
        faShip.PlayLoop(srShip, sprites.Staying, 0f);

        animating = false;
    }

    public override float AnimTime_Depart
    {
        get { return sprites.Lifting.Length * ANIMATION_PERIOD; }
    }
    protected override IEnumerator AnimCor_Depart()
    {
        srShip.sortingOrder = sortingOrder;
        // The ship snaps to the landed position before lifting, wherever the tween left it.
        transform.position = position;

        // åéæ·æ·æ¶æä½
        faShip.PlaySingle(srShip, sprites.Lifting, ANIMATION_SPEED);
        yield return new WaitForSeconds(sprites.Lifting.Length * ANIMATION_PERIOD);

        // After the lifting frames the ship is hidden rather than flown away.
        EnableRenderer(false);
        animating = false;
    }
}
