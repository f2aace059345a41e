// Stand-in for UnityEngine.UI.Image: keeps its sprite and fill amount; native size is the sprite's pixel size.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }

        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        public override void SetNativeSize()
        {
            if (sprite != null && rectTransform != null)
            {
                rectTransform.anchorMax = rectTransform.anchorMin;
                // Uses the raw pixel size; Unity also scales by the sprite's pixels per unit.
                rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
            }
        }
    }
}
