/*
 * Fades a sprite in and out with LeanTween and dims it while the mouse hovers over it. The
 * isVisible flag set by ToggleDisplay gates hover fades and decides whether the object stays
 * active once the fade ends.
 */
using UnityEngine;

public class HurricaneController : MonoBehaviour
{
    [SerializeField] private SpriteRenderer spriteRenderer;
    
    [SerializeField] [Range(0f, 1f)] private float fullAlphaValue;
    [SerializeField] [Range(0f, 1f)] private float transparentAlphaValue;
    
    private bool isVisible;

    private void OnMouseEnter()
    {
        ToggleTransparency(true);
    }
    
    private void OnMouseExit()
    {
        ToggleTransparency(false);
    }

    private void OnClick()
    {
        
    }

    private void ToggleTransparency(bool isTransparent)
    {
        // Hover fades run only while shown, so hovering cannot change the alpha of a hidden or
        // fading-out sprite.
        if (!isVisible) return;
        
        LeanTween.alpha(gameObject, isTransparent ? transparentAlphaValue : fullAlphaValue, 0.5f)
            .setEase(LeanTweenType.easeOutExpo);
    }

    public void ToggleDisplay(bool isVisible)
    {
        this.isVisible = isVisible;
        if (isVisible)
        {
            // Starting from zero alpha makes every show fade in from fully transparent.
            spriteRenderer.color = new Color(1f, 1f, 1f, 0f);
        }
        
        LeanTween.alpha(gameObject, isVisible ? fullAlphaValue : 0, 1f)
            .setEase(LeanTweenType.easeOutCubic)
            .setOnComplete(OnToggleFinish);

        if (isVisible)
        {
            // Activated at once so the fade-in is visible, while hiding deactivates only in
            // OnToggleFinish after the fade-out.
            gameObject.SetActive(true);    
        }
    }
    
    private void OnToggleFinish()
    {
        gameObject.SetActive(isVisible);
    }

    public void Init(Location currentLocation, int sortingOrder)
    {
        // For example, cell (2, 3) maps to (80, 96), which centres the sprite horizontally within
        // a 32-unit cell.
        transform.position = new Vector3((currentLocation.x + 0.5f) * 32, currentLocation.y * 32);
        spriteRenderer.sortingOrder = sortingOrder;
    }
    
    public void UpdateSortingOrder(int sortingOrder)
    {
        spriteRenderer.sortingOrder = sortingOrder;
    }
    
    public void SetMaterial(Material[] material)
    {
        spriteRenderer.materials = material;
    }
}
