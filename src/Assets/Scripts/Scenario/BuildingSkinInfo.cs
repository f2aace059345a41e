/*
 * Describes how a building is drawn and heard: placement tweaks, sprite sets for up to four tiers
 * in enabled and disabled forms, shadows, optional direction sprites and sound settings. Sprite
 * lookups fall back from the requested tier to the nearest lower tier that has sprites, ending at
 * tier 1. A disabled request falls back to enabled sprites when there is no disabled tier-1 set.
 * Each tier holds several SpriteArray variants, and the map location chooses which one is used
 * through OffsetXY.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "Building skin", menuName = "Building/Skin")]
public class BuildingSkinInfo : ScriptableObject
{
    [Header("Settings")]
    public bool displayOnTop = default;
    public bool lowBuilding = false;
    public int deltaSortingOrder = default;
    public Vector2 deltaPosition = default;
    public Vector3 localScale;

    [Header("Graphics")]
    public Sprite[] customSpritesUI;

    public bool hasSpecialAnimation;
    public bool disableUpgradeAnimation;

    /// <summary>
    /// HasDisabledSprite checks only tier 1, so disabled sprites in higher tiers are used only if
    /// tier 1 also has some.
    /// </summary>
    public SpriteArray[] disabledBuildingSpritesTier1;
    public SpriteArray[] disabledBuildingSpritesTier2;
    public SpriteArray[] disabledBuildingSpritesTier3;
    public SpriteArray[] disabledBuildingSpritesTier4;
    public SpriteArray[] buildingSpritesTier1;
    public SpriteArray[] buildingSpritesTier2;
    public SpriteArray[] buildingSpritesTier3;
    public SpriteArray[] buildingSpritesTier4;

    /// <summary>
    /// Shadows come in three tiers. GetShadowSprites and GetShadowOffset both map levels 3 and 4 to
    /// tier 3.
    /// </summary>
    public int shadowOffset1;
    public Sprite[] shadowSpriteTier1;
    public int shadowOffset2;
    public Sprite[] shadowSpriteTier2;
    public int shadowOffset3;
    public Sprite[] shadowSpriteTier3;
    public Sprite[] directionOrientedSprites;

    [Header("Sounds")]
    public SoundInfo soundLoop;
    public SoundCollectionInfo soundsCollection;
    public SoundInfo soundVisiting;
    public float animationSpeed = 2f;
    public int minSoundDistance = 50;
    public int maxSoundDistance = 200;

    /// <summary>
    /// Direction-oriented drawing turns on only when exactly 16 direction sprites are set.
    /// </summary>
    public bool IsDirectionOriented => directionOrientedSprites != null && directionOrientedSprites.Length == 16;
    public bool HasDisabledSprite => disabledBuildingSpritesTier1 != null && disabledBuildingSpritesTier1.Length > 0;

    private SpriteArray[] GetEnabledSpritesArrays(int tier)
    {
        // Walks down from the requested tier to tier 2 and returns the first non-empty set. Values
        // above 4 step down to 4 before anything matches, and a tier of 1 or less goes straight to
        // tier 1. Example: tier 4 with only tiers 1 and 2 filled returns tier 2.
        for (int i = tier; i > 1; i--)
        {
            if (i == 4 && buildingSpritesTier4 != null && buildingSpritesTier4.Length > 0)
            {
                return buildingSpritesTier4;
            }
            if (i == 3 && buildingSpritesTier3 != null && buildingSpritesTier3.Length > 0)
            {
                return buildingSpritesTier3;
            }
            if (i == 2 && buildingSpritesTier2 != null && buildingSpritesTier2.Length > 0)
            {
                return buildingSpritesTier2;
            }
        }
        return buildingSpritesTier1;
    }

    private SpriteArray[] GetDisabledSpritesArrays(int tier)
    {
        for (int i = tier; i > 1; i--)
        {
            if (i == 4 && disabledBuildingSpritesTier4 != null && disabledBuildingSpritesTier4.Length > 0)
            {
                return disabledBuildingSpritesTier4;
            }
            if (i == 3 && disabledBuildingSpritesTier3 != null && disabledBuildingSpritesTier3.Length > 0)
            {
                return disabledBuildingSpritesTier3;
            }
            if (i == 2 && disabledBuildingSpritesTier2 != null && disabledBuildingSpritesTier2.Length > 0)
            {
                return disabledBuildingSpritesTier2;
            }
        }
        return disabledBuildingSpritesTier1;
    }
    /// <summary>
    /// isDisabledSprites tells the caller whether disabled art was really found. A disabled
    /// building without disabled art gets enabled sprites and false.
    /// </summary>
    private SpriteArray[] GetSpritesArrays(int tier, bool isEnabled, out bool isDisabledSprites)
    {
        if (!isEnabled)
        {
            isDisabledSprites = HasDisabledSprite;
            return isDisabledSprites ? GetDisabledSpritesArrays(tier) : GetEnabledSpritesArrays(tier);
        }
        else
        {
            isDisabledSprites = false;
            return GetEnabledSpritesArrays(tier);
        }
    }

    /// <summary>
    /// Both defaults take the first sprite of the first tier-1 variant.
    /// </summary>
    public Sprite DefaultDisabledSprite => HasDisabledSprite ? GetDisabledSpritesArrays(1)[0].sprites[0] : GetEnabledSpritesArrays(1)[0].sprites[0];

    public Sprite DefaultSprite => GetEnabledSpritesArrays(1)[0].sprites[0];

    public Sprite[] GetSprites(Location location, int level, bool isEnabled)
    {
        var spriteArrays = GetSpritesArrays(level, isEnabled, out bool isDisabledSprites);
        // OffsetXY reduces the location using the variant count, and the result picks one variant
        // of the chosen tier.
        int key = location.OffsetXY(spriteArrays.Length);
        return spriteArrays[key].sprites;
    }

    public Sprite[] GetSprites(Location location, int level, bool isEnabled, string crossMask)
    {
        // On a direction-oriented skin, a non-empty cross mask returns the single matching
        // direction sprite and ignores level and enabled state.
        if (IsDirectionOriented && !string.IsNullOrEmpty(crossMask))
        {
            return new Sprite[] { directionOrientedSprites.GetConnectedObject(crossMask) };
        }
        return GetSprites(location, level, isEnabled);
    }

    /// <summary>
    /// customSpritesUI is indexed by level starting at 1 and is used only when it holds at least
    /// that many entries. Otherwise the first sprite for Location.Zero is used. Example: three
    /// custom sprites at level 2 give customSpritesUI[1].
    /// </summary>
    public Sprite GetUISprite(int level, bool isEnabled)
    {
        if (customSpritesUI != null && customSpritesUI.Length >= level)
        {
            return customSpritesUI[level - 1];
        }
        return GetSprite(Location.Zero, level, isEnabled);
    }

    public Sprite GetSprite(Location location, int level, bool isEnabled)
    {
        return GetSprites(location, level, isEnabled)[0];
    }

    /// <summary>
    /// Levels outside 1 to 4 give null.
    /// </summary>
    public Sprite[] GetShadowSprites(int level)
    {
        switch (level)
        {
            case 1:
                return shadowSpriteTier1;

            case 2:
                return shadowSpriteTier2;

            case 3:
            case 4:
                return shadowSpriteTier3;
        }
        return null;
    }

    /// <summary>
    /// Levels outside 1 to 4 give 0.
    /// </summary>
    public int GetShadowOffset(int level)
    {
        switch (level)
        {
            case 1:
                return shadowOffset1;

            case 2:
                return shadowOffset2;

            case 3:
            case 4:
                return shadowOffset3;
        }
        return 0;
    }
}
