/*
 * Shows a pair of UI images, an outer one and an optional inner one, for terrain, tiles and
 * buildings. Each typed Display overload picks two sprites and passes them to the sprite-based
 * Display. That method assigns the sprites, hides the inner image when it gets no sprite, and then
 * either sizes both images natively or stretches the outer one to fill its parent. The other
 * methods apply visibility, alpha, material or color to both images, skipping the inner one when
 * it is not assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class DoubleImageUI : MonoBehaviour
{
    [SerializeField]
    private bool useCustomScale;
    [SerializeField]
    private float SCALE_AMOUNT = 2;
    [SerializeField]
    private bool useCustomPivot;
    [SerializeField]
    private Vector2 PIVOT;
    [SerializeField]
    private Image outerImage;
    [SerializeField]
    private Image innerImage;

    [SerializeField]
    private Sprite underConstructionSprite;

    public Image OuterImage => outerImage;
    /// <summary>
    /// Gives 0.01 times SCALE_AMOUNT when useCustomScale is set, otherwise 0.01; with the default
    /// of 2 this is 0.02. Only the outer image uses it.
    /// </summary>
    public float Scale => 0.01f * (useCustomScale ? SCALE_AMOUNT : 1);
    
    public void Display(TerrainInfo terrainInfo, bool isUnderground = false, int level = 0)
    {
        var sprites = DataManager.Instance;
        Display(sprites.GetTerrainSprite(terrainInfo.type, isUnderground), 
            sprites.GetTerrainSpriteTop(terrainInfo.type, isUnderground, level), true);
    }

    public void Display(Tile tile)
    {
        Display(tile.GetTerrainSpriteOuter, tile.GetTerrainSpriteInner, true);
    }

    public void Display(BuildingDisplay buildingDisplay)
    {
        var building = buildingDisplay.Building;

        // The flag is true only when the building is neither disabled nor an empty house, and only
        // the first returned sprite is shown.
        var mainSprite = buildingDisplay.CurrentSkin.GetSprites(building.Location, building.Level,
            (!building.IsDisabled && !building.IsEmptyHouse))[0];
        // Unfinished buildings show the under-construction sprite as the inner layer in place of
        // the status sprite.
        var secondarySprite = building.IsConstructed ? buildingDisplay.StatusSprite : underConstructionSprite;

        Display(mainSprite, secondarySprite, true);
    }

    public void Display(BuildingInfo buildingInfo, int level = 1)
    {
        if (buildingInfo == null)
        {
            return;
        }
        
        // Depth falls back to 0 when there is no game manager or current level. A missing skin
        // gives a null outer sprite, and the inner image is hidden because no second sprite is
        // passed.
        Display(buildingInfo.GetSkin(GameManager.Instance?.CurrentLevel?.SelectedDepth ?? 0)?.GetUISprite(level, true), null, true);
    }

    // This exists because this will be the only way to handle advanced scenarios that need access to the component
    public void Display(Sprite sprite0, Sprite sprite1 = null, bool setNativeSize = false, bool resetSize = false)
    {
        outerImage.sprite = sprite0;
        
        if (innerImage)
        {
            innerImage.sprite = sprite1;
            innerImage.gameObject.SetActive(sprite1 != null);
        }

        {
            var transform = this.transform as RectTransform;
            var outerTransform = outerImage.rectTransform;
            if (setNativeSize)
            {
                // Anchors and pivot share one point, PIVOT or the bottom-left corner, so a zero
                // anchoredPosition puts the pivot exactly on that point.
                outerTransform.anchorMin = outerTransform.anchorMax = useCustomPivot ? PIVOT : Vector2.zero;
                outerTransform.pivot = useCustomPivot ? PIVOT : Vector2.zero;
                outerTransform.anchoredPosition = Vector2.zero;
                outerTransform.localScale = Vector2.one * Scale;
                outerImage.SetNativeSize();
                
                // Without an inner sprite, the inner transform keeps whatever layout it had
                // before.
                if (innerImage == null || sprite1 == null) return;
                var innerTransform = innerImage.rectTransform;
                innerTransform.anchorMin = innerTransform.anchorMax = useCustomPivot ? PIVOT : Vector2.zero;
                innerTransform.pivot = useCustomPivot ? PIVOT : Vector2.zero;
                // The inner image gets unit scale, while the outer one gets Scale.
                innerTransform.localScale = Vector2.one;
                innerImage.SetNativeSize();
            }
            else if(resetSize)
            {
                // This branch runs only when setNativeSize is false. Zero offsets between anchors
                // at 0 and 1 make the outer image fill its parent.
                outerTransform.anchorMin = new Vector2(0,0);
                outerTransform.anchorMax = new Vector2(1,1);
                outerTransform.pivot = new Vector3(0.5f, 0.5f);
                outerTransform.anchoredPosition = Vector2.zero;
                outerTransform.offsetMin = outerTransform.offsetMax = Vector2.zero;
                outerTransform.localScale = Vector2.one;
            }
        }
    }

    public void Hide()
    {
        // Only the Image components are disabled, so the game objects stay active.
        outerImage.enabled = false;
        if (innerImage)
        {
            innerImage.enabled = false;
        }
    }

    public void ToggleTransparency(bool isTransparent)
    {
        // Only alpha changes; the existing RGB values are kept.
        float targetAlpha = isTransparent ? 0.5f : 1;
        var outerColor = outerImage.color;
        outerImage.color = new Color(outerColor.r, outerColor.g, outerColor.b, targetAlpha);
        if (innerImage)
        {
            var innerColor = innerImage.color;
            innerImage.color = new Color(innerColor.r, innerColor.g, innerColor.b, targetAlpha);
        }
    }

    public void SetMaterial(Material material)
    {
        outerImage.material = material;
        if (innerImage)
        {
            innerImage.material = material;
        }
    }

    public void SetColor(Color color)
    {
        // This replaces alpha as well, which undoes any earlier ToggleTransparency call.
        outerImage.color = color;
        if (innerImage)
        {
            innerImage.color = color;
        }
    }
}
