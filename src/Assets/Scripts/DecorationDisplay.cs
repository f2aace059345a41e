using UnityEngine;

// A building module drawn on top of its building (BuildingDisplay.modulesDisplays).
public class DecorationDisplay : MonoBehaviour
{
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private FrameAnimation frameAnimation;

    private BuildingSkinInfo skin;
    private Location location;
    private EModuleType moduleType;

    public void Init(BuildingModuleInfo info, Location location, EBuildingType buildingType, EModuleType moduleType, Vector2 deltaPosition)
    {
        this.location = location;
        this.moduleType = moduleType;
        // Cells with a nonzero z get the skin for that case.
        skin = info.GetSkin(buildingType, location.z != 0);
        // The building's own offset is subtracted so the skin offset is measured from the
        // building.
        transform.localPosition = skin.deltaPosition - deltaPosition;
        spriteRenderer.enabled = true;
    }

    public void UpdateDisplay(float enabledModifier, float moduleUsed, bool instant)
    {
        // Animates only when both values are positive; otherwise the speed is 0, which holds the
        // frames still.
        bool isEnabled = enabledModifier > 0f && moduleUsed > 0f;
        frameAnimation.PlayLoop(spriteRenderer, skin.GetSprites(location, 1, isEnabled), isEnabled ? skin.animationSpeed : 0f, location.OffsetXY(0));
    }

    public void UpdateOrder(int sortingOrder, float sortingZ)
    {
        // The +1 keeps the module above a building drawn at sortingOrder, before the skin's own
        // offset.
        spriteRenderer.sortingOrder = sortingOrder + 1 + skin.deltaSortingOrder;
        // The 0.01 step off sortingZ matches the +1 sorting order on the z axis.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, sortingZ - 0.01f);
    }

    public void SetMaterial(Material[] material)
    {
        spriteRenderer.materials = material;
    }

    public void ShowDispay(EModuleType type, bool show)
    {
        // Each display answers only to its own module type.
        if (type == moduleType)
        {
            spriteRenderer.enabled = show;
        }
    }
}
