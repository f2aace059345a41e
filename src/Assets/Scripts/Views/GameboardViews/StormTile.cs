/*
 * Draws one cell of the storm overlay with three stacked renderers: shadow, dust and lightning.
 * The four-argument Show sets up an interior cell. The five-argument Show sets up an edge cell,
 * whose shadow sprite and rotation depend on which of its neighbors are interior. Both set the
 * dust alpha from the Manhattan distance to the center and the sorting order from the location.
 * The display later calls PlayBoltAnimation, Hide, or UpdateOrder(offset) when the storm moves.
 */
using UnityEngine;

public class StormTile : MonoBehaviour
{
    /// <summary>
    /// Dust alpha is clamped to this range, so even the center stays partly see-through and far
    /// edges stay visible.
    /// </summary>
    private const float MAX_DUST_ALPHA = 0.8f;
    private const float MIN_DUST_ALPHA = 0.2f;

    private Location location;
    /// <summary>
    /// Kept so that the sorting order can be recomputed after a move.
    /// </summary>
    private Location levelDimension;
    [SerializeField] private Sprite[] shadowSprites;
    [SerializeField] private Sprite[] dustStormSprites;
    [SerializeField] private SpriteArray[] boltFxSprites;
    [SerializeField] private SpriteRenderer shadowRenderer;
    [SerializeField] private SpriteRenderer dustRenderer;
    [SerializeField] private SpriteRenderer fxRenderer;
    [SerializeField] private FrameAnimation dustAnimation;
    [SerializeField] private FrameAnimation fxAnimation;
    [SerializeField] private SoundInfo thunderboltSound;
    [SerializeField] private SoundInfo dustStormSound;
    [SerializeField] private AudioSource audioPlayer;
    /// <summary>
    /// True for ring tiles. The display uses it to skip bolts and storm flags on these tiles.
    /// </summary>
    bool isOnEdge;

    public Location Location => location;
    public bool IsOnEdge => isOnEdge;

    public void Show(Level level, Location location, Location stormCenter, float radius)
    {
        // Only the center tile loops the storm sound. The others fade out any sound left from an
        // earlier use of this pooled object.
        if (location == stormCenter)
        {
            SoundManager.PlayLooping(audioPlayer, dustStormSound);
        }
        else
        {
            SoundManager.StopWithFade(audioPlayer);
        }
        levelDimension = level.Dimension;
        this.location = location;
        isOnEdge = false;
        // One grid cell spans 32 world units.
        transform.position = new Vector3(location.x * 32, location.y * 32);
        shadowRenderer.sprite = shadowSprites[0];
        // Alpha is (2r − |dx| − |dy|)/(2r), clamped to 0.2–0.8. With r = 3 and an offset of (1,1)
        // it is 4/6 ≈ 0.67. The center gives 1, which is clamped to 0.8.
        ToggleDustStormAnimation(true, Mathf.Min(MAX_DUST_ALPHA, Mathf.Max(MIN_DUST_ALPHA, ((radius + radius) - Mathf.Abs((location - stormCenter).x) - Mathf.Abs((location - stormCenter).y)) / (radius + radius))));
        UpdateOrder();
    }
    public void Show(Level level, Location location, Location stormCenter, float radius, bool[] neighborsMask)
    {
        levelDimension = level.Dimension;
        this.location = location;
        isOnEdge = true;
        transform.position = new Vector3(location.x * 32, location.y * 32);
        int neighborsNumber = 0;
        foreach (bool b in neighborsMask)
        {
            if (b) neighborsNumber++;
        }
        //Count neighbors and decide which sprite to use
        int rotations = 0;
        int spriteIndex = 0;
        // Random.Range on ints excludes its upper bound. No neighbors gives sprite 1 or 2, one
        // neighbor gives 3 or 4, and two gives 5. Three or more keep sprite 0.
        switch (neighborsNumber)
        {
            case 0:
                spriteIndex = Random.Range(1, 3);
                break;
            case 1:
                spriteIndex = Random.Range(3, 5);
                break;
            case 2:
                spriteIndex = 5;
                break;
            default:
                break;
        }
        // With one interior neighbor, the rotation is that neighbor's mask index plus one, mod 4.
        // A neighbor to the right (index 1) gives two quarter turns.
        if (neighborsNumber == 1)
        {
            for (int i = 0; i < neighborsMask.Length; i++)
            {
                if (neighborsMask[i])
                {
                    rotations = i;
                    break;
                }
            }
            rotations = (rotations + 1) % 4;
        }
        else
        {
            // With zero or more than one neighbor, the rotation comes from which quadrant the cell
            // is in relative to the center. Special cases apply when the center lies on the
            // board's maximum x or y and the cell is in line with it.
            Location towardsCenter = location - stormCenter;
            if (stormCenter.x == level.Dimension.x && towardsCenter.x == 0)
            {
                if (towardsCenter.y > 0)
                {
                    rotations = 0;
                }
                else
                {
                    rotations = 1;
                }
            }
            else if (stormCenter.y == level.Dimension.y && towardsCenter.y == 0)
            {
                if (towardsCenter.x > 0)
                {
                    rotations = 0;
                }
                else
                {
                    rotations = 3;
                }
            }

            else if (towardsCenter.x > 0)
            {
                if (towardsCenter.y > 0)
                {
                    rotations = 0;
                }
                else
                {
                    rotations = 1;
                }
            }
            else if (towardsCenter.y > 0)
            {
                rotations = 3;
            }
            else
            {
                rotations = 2;
            }
        }

        shadowRenderer.sprite = shadowSprites[spriteIndex];
        // Resets the rotation before turning, so rotations from a previous use don't add up. Each
        // step turns 90 degrees around the back axis, which is clockwise on screen.
        shadowRenderer.transform.rotation = Quaternion.identity;
        shadowRenderer.transform.Rotate(Vector3.back, 90 * rotations);

        ToggleDustStormAnimation(true, Mathf.Min(MAX_DUST_ALPHA, Mathf.Max(MIN_DUST_ALPHA, ((radius + radius) - Mathf.Abs((location - stormCenter).x) - Mathf.Abs((location - stormCenter).y)) / (radius + radius))));
        UpdateOrder();
    }
    public void ToggleDustStormAnimation(bool isOn, float alpha = 1)
    {
        // The shadow fades to fully shown or fully hidden over the storm's animation time.
        LeanTween.alpha(shadowRenderer.gameObject, isOn ? 1 : 0, DustStormDisplay.STORM_ANIMATION_TIME).setEase(LeanTweenType.easeOutCubic);
        if (isOn)
        {
            dustRenderer.color = new Color(1, 1, 1, alpha);
            // The frame rate scales with alpha, from 7 fps at 0.8 down to 1.75 fps at 0.2. The
            // random start frame keeps neighboring tiles out of step.
            dustAnimation.PlayLoop(dustRenderer, dustStormSprites, 7 * (alpha / MAX_DUST_ALPHA), Random.Range(0, dustStormSprites.Length));
        }
        else
        {
            dustAnimation.StopLoop();
            dustRenderer.sprite = null;
        }
    }
    public void PlayBoltAnimation()
    {
        // Plays a randomly chosen bolt sequence once at 14 fps, with a thunder sound.
        fxAnimation.PlaySingle(fxRenderer, boltFxSprites[Random.Range(0, boltFxSprites.Length)].sprites, 14);
        SoundManager.PlayOneShot(audioPlayer, thunderboltSound);
    }
    public void Hide()
    {
        SoundManager.StopWithFade(audioPlayer);
        ToggleDustStormAnimation(false);
    }
    public void SetMaterial(Material[] material)
    {
        shadowRenderer.materials = material;
        dustRenderer.materials = material;
        fxRenderer.materials = material;
    }

    public void UpdateOrder()
    {
        // The offsets 0, 2 and 4 keep the shadow below the dust and the dust below the bolts
        // within the cell's order.
        int sortingOrder = HelperTools.SortingOrder(location, levelDimension);
        shadowRenderer.sortingOrder = sortingOrder;
        dustRenderer.sortingOrder = sortingOrder + 2;
        fxRenderer.sortingOrder = sortingOrder + 4;
    }
    public void UpdateOrder(Location offset)
    {
        // Only the stored grid location shifts. The world position moves with the parent's tween.
        location += offset;
        UpdateOrder();
    }
}
