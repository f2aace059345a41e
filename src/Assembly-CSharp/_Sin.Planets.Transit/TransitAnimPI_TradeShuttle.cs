/*
 * Flies a trade shuttle in to a location and lands it, then later lifts it and flies it out again.
 * The shuttle is hidden after each leg ends. Init picks the sprite entry from the location, places
 * the ship in its Staying pose and hides it. Both coroutines raise sorting by 1000 while airborne
 * and copy the ship's order to every trail. The depart coroutine pads its end, so its length never
 * depends on the sampled delay or offset.
 */
using System.Collections;
using UnityEngine;

public class TransitAnimPI_TradeShuttle : TransitAnimPI
{
    private const float ANIMATION_SPEED = 8f;        // æ¯ç§å¸§æ•°
    private const float ANIMATION_PERIOD = 1f / ANIMATION_SPEED; // å¸§é—´éš”

    // å±æ€§ä¸å­—æ®µ

    // Spriteæ¸²æŸ“
    [SerializeField] private SpaceShipAnimInfo[] animInfo;
    [SerializeField] private SpriteRenderer srShip;
    [SerializeField] private FrameAnimation faShip;
    [SerializeField] private TrailRenderer[] trails;

    // é£è¡è®¾å®š
    [SerializeField] private float flyTime = 3f;
    [SerializeField] private Vector3 flyOffset;
    [SerializeField] private Vector3 flyOffsetBox;   // éæºåç§»ç©ºé´
    [SerializeField] private float landingTime = 0.8f;      // é»èææ¶é´
    [SerializeField, Min(0f)] private float randomDeltaTime;             // é¨æºéæ ·æ¶é´

    // é³æ
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private SoundInfo soundArrive;
    [SerializeField] private SoundInfo soundLoop;
    [SerializeField] private SoundInfo soundDepart;

    private int infoId;
    private float maxFlyTime;
    private SpaceShipAnimInfo sprites => animInfo[infoId];
    protected override Vector3 WorldCenterPosition => transform.position + new Vector3(16f, 16f);

    public override string PoolId => "TradeShuttle";

    public override void Init(Location location, Material[] material)
    {
        base.Init(location, material);
        maxFlyTime = flyTime * ((flyOffset + flyOffsetBox).magnitude / flyOffset.magnitude);

        // ä¸´æ¶ä»£ç 
        infoId = location.OffsetXY(animInfo.Length);

        // å±æ§åå§å
        srShip.sortingOrder = sortingOrder;
        srShip.transform.localPosition = new Vector3(srShip.transform.localPosition.x, srShip.transform.localPosition.y, sortingZ - 0.18f);
        foreach (var tr in trails)
        {
            // Trails are set 0.12 below sortingZ and the ship 0.18 below it, keeping their depths
            // apart.
            tr.sortingOrder = sortingOrder + 1000;
            tr.transform.localPosition = new Vector3(tr.transform.localPosition.x, tr.transform.localPosition.y, sortingZ - 0.12f);
        }
        transform.position = position;
        faShip.PlayLoop(srShip, sprites.Staying, 0f);

        // æ¸²æå¨
        srShip.materials = material;
        EnableRenderer(false);
    }

    public override void EnableRenderer(bool enable)
    {
        srShip.enabled = enable;
        foreach (var tr in trails)
        {
            // Trails are switched on and off by activating their GameObjects, not by their
            // renderer.
            tr.gameObject.SetActive(enable);
        }
    }

    public override float AnimTime_Arrive
    {
        // Uses twice randomDeltaTime because the arrival delay is sampled from 2 *
        // randomDeltaTime.
        get { return 2f * randomDeltaTime + maxFlyTime + landingTime + sprites.Landing.Length * ANIMATION_PERIOD; }
    }
    protected override IEnumerator AnimCor_Arrive()
    {
        var deltTime = Rand(2f * randomDeltaTime);

        yield return new WaitForSeconds(deltTime);
        EnableRenderer(true);

        SoundManager.Play(soundLoop, audioSource, false);
        srShip.sortingOrder = sortingOrder + 1000;
        foreach (var tr in trails)
        {
            tr.sortingOrder = srShip.sortingOrder;
        }

        //é«ç©ºé¸ç
        Vector3 pos = position + Vector3.up * 32f;
        // Here the x part uses Rand and the y part RandMirror. The start point is pos - off * 32,
        // opposite to the Terraform ship's pos + off * 32.
        Vector3 off = flyOffset + new Vector3(Rand(flyOffsetBox.x), RandMirror(flyOffsetBox.y), 0f);
        float offTime = flyTime * off.magnitude / flyOffset.magnitude;

        transform.localPosition = pos - off * 32f;
        transform.LeanMoveLocal(pos, offTime).setEaseInOutCubic();
        faShip.PlayLoop(srShip, sprites.Flying, ANIMATION_SPEED);
        // The flying loop runs until only the decelerating frames remain of offTime.
        yield return new WaitForSeconds(offTime - sprites.Decelerating.Length * ANIMATION_PERIOD);

        //æ¬éª¤åéæ¿å¾æºä½
        faShip.PlaySingle(srShip, sprites.Decelerating, ANIMATION_SPEED);
        yield return new WaitForSeconds(sprites.Decelerating.Length * ANIMATION_PERIOD);

        //é»èææ¶é´
        srShip.sortingOrder = sortingOrder;
        foreach (var tr in trails)
        {
            tr.sortingOrder = srShip.sortingOrder;
        }
        pos = position + Vector3.up * 32f * 0.1f;
        transform.LeanMoveLocal(pos, landingTime);
        faShip.PlayLoop(srShip, sprites.LandingLoop, ANIMATION_SPEED);
        yield return new WaitForSeconds(landingTime);
        // The arrival sound plays after the first descent finishes, just before touchdown.
        SoundManager.Play(soundArrive, audioSource, false);

        //æ¬éª¤åå¨é»èæä½
        pos = position;
        transform.LeanMoveLocal(pos, sprites.Landing.Length * ANIMATION_PERIOD * 0.5f).setEaseOutQuad();
        faShip.PlaySingle(srShip, sprites.Landing, ANIMATION_SPEED * 2f);
        yield return new WaitForSeconds(sprites.Landing.Length * ANIMATION_PERIOD * 0.5f);
        faShip.PlayLoop(srShip, sprites.Staying, 0f);

        animating = false;

        // Once animating is cleared, the shuttle waits for the end of the frame and then hides, so
        // it is not left visible after landing.
        yield return new WaitForEndOfFrame();
        EnableRenderer(false);
    }

    public override float AnimTime_Depart
    {
        get { return randomDeltaTime + maxFlyTime + landingTime + sprites.Lifting.Length * ANIMATION_PERIOD; }
    }
    protected override IEnumerator AnimCor_Depart()
    {
        var deltTime = Rand(randomDeltaTime);
        yield return new WaitForSeconds(deltTime);

        srShip.sortingOrder = sortingOrder;
        foreach (var tr in trails)
        {
            tr.sortingOrder = srShip.sortingOrder;
        }
        transform.position = position;

        SoundManager.Play(soundDepart, audioSource, true);

        //æ¬éª¤ä¸çæå¼º
        Vector3 pos = position + Vector3.up * 32f * 0.1f;
        // Lift-off mirrors touchdown. It plays Lifting at double speed over half its time while
        // rising to 3.2 units with an ease-in.
        transform.LeanMoveLocal(pos, sprites.Lifting.Length * ANIMATION_PERIOD * 0.5f).setEaseInQuad();
        faShip.PlaySingle(srShip, sprites.Lifting, ANIMATION_SPEED * 2f);
        yield return new WaitForSeconds(sprites.Lifting.Length * ANIMATION_PERIOD * 0.5f);

        //é»èææ¶é´
        pos = position + Vector3.up * 32f;
        // The shuttle climbs to 32 units over landingTime while looping LiftingLoop.
        transform.LeanMoveLocal(pos, landingTime);
        faShip.PlayLoop(srShip, sprites.LiftingLoop, ANIMATION_SPEED);
        yield return new WaitForSeconds(landingTime);

        //æ¬éª¤åå¢å æé«æç²
        srShip.sortingOrder = sortingOrder + 1000;
        foreach (var tr in trails)
        {
            tr.sortingOrder = srShip.sortingOrder;
        }
        Vector3 off = flyOffset + new Vector3(Rand(flyOffsetBox.x), RandMirror(flyOffsetBox.y), 0f);
        float offTime = flyTime * off.magnitude / flyOffset.magnitude;

        // It leaves along +off * 32 from its current height, away from the side where arrivals
        // start.
        pos = transform.localPosition + off * 32f;
        transform.LeanMoveLocal(pos, offTime).setEaseInCubic();
        faShip.PlaySingle(srShip, sprites.Accelerating, ANIMATION_SPEED);
        yield return new WaitForSeconds(sprites.Accelerating.Length * ANIMATION_PERIOD);
        faShip.PlayLoop(srShip, sprites.Flying, ANIMATION_SPEED);
        yield return new WaitForSeconds(offTime - sprites.Accelerating.Length * ANIMATION_PERIOD);

        // It stops the loop, hides, stops audio and resets to position before padding out the
        // remaining time.
        faShip.StopLoop();
        EnableRenderer(false);
        audioSource.Stop();
        transform.position = position;
        // This padding makes the total deltTime + half lift + landingTime + offTime + pad equal
        // half lift + landingTime + maxFlyTime + randomDeltaTime. For example, maxFlyTime 3.75,
        // offTime 3, randomDeltaTime 0.5 and deltTime 0.2 give a pad of 1.05 s.
        yield return new WaitForSeconds(maxFlyTime - offTime + randomDeltaTime - deltTime);

        animating = false;
    }
}
