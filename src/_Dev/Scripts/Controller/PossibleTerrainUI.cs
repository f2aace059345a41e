/*
 * Sets up a terrain icon with an optional top layer and a localized tooltip that names the terrain
 * in yellow.
 */
using UnityEngine;
using UnityEngine.UI;

public class PossibleTerrainUI : MonoBehaviour
{
	[SerializeField] Image imageUI = default;
	[SerializeField] Image imageTopUI = default;
	[SerializeField] TooltipArea tooltipArea = default;

	public void Init(ETerrainType terrainType, Sprite sprite, Sprite spriteTop)
    {
		// The title key is TITLE_ plus the upper-cased enum name.
		tooltipArea.SetMessage(string.Format(HelperTools.Localize("POSSIBLE_TERRAIN", ELocalizationCategory.Tooltips), "<color=yellow>" + HelperTools.Localize(string.Format("TITLE_{0}", terrainType.ToString().ToUpper()), ELocalizationCategory.Terrains) + "</color>"));
		imageUI.sprite = sprite;
		imageTopUI.sprite = spriteTop;
		imageTopUI.enabled = spriteTop != null;
		if (spriteTop != null)
		{
			// Tall top sprites get a raised pivot: 64 × 96 gives a ratio of 1.5 and pivot y 0.75;
			// ratios up to 1.02 stay centred.
			if ((float)spriteTop.rect.height / spriteTop.rect.width > 1.02f)
			{
				imageTopUI.rectTransform.pivot = new Vector2(0.5f, 0.5f * ((float)spriteTop.rect.height / spriteTop.rect.width));
			}
			else
			{
				imageTopUI.rectTransform.pivot = new Vector2(0.5f, 0.5f);
			}
		}
		else
		{
			imageTopUI.rectTransform.pivot = new Vector2(0.5f, 0.5f);
		}
	}
}
