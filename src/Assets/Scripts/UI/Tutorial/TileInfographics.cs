/*
 * Shows a tile's layer icon and production caption in a colour set by production type and
 * connection, and hides itself when the layer is None or 0.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TileInfographics : MonoBehaviour
{
	[SerializeField]
	private SpriteRenderer imageRenderer;

	[SerializeField]
	private TextMeshPro captionText;

	[SerializeField]
	private Sprite[] connectedSprites;

	[SerializeField]
	private Sprite[] disconnectedSprites;

	[SerializeField]
	private Color[] colors;

	public void Show(ELayerType layer, EProductionType productionType, int productionValue, bool isConnected)
	{
		if (layer == ELayerType.None || layer == 0)
		{
			Hide();
			return;
		}
		// Base uses colors[3] and any disconnected tile uses colors[2]. Connected Consume or
		// Stockpile tiles use colors[0]; all other connected tiles use colors[1].
		Color color = ((productionType != EProductionType.Base) ? ((!isConnected) ? colors[2] : ((productionType == EProductionType.Consume || productionType == EProductionType.Stockpile) ? colors[0] : colors[1])) : colors[3]);
		// The caption is empty for Stockpile, and for People when productionType is 0. It reads
		// "base" for Base, "+5" for type 0 with value 5, and "-5" for any other type.
		captionText.text = ((productionType != EProductionType.Stockpile && (layer != ELayerType.People || productionType != 0)) ? ((productionType == EProductionType.Base) ? "base" : (((int)productionType == 0) ? ("+" + productionValue) : ("-" + productionValue))) : "");
		// Both sprite arrays are indexed by layer − 1, so the first non-zero layer uses element 0.
		imageRenderer.sprite = (isConnected ? connectedSprites : disconnectedSprites)[(int)(layer - 1)];
		captionText.color = color;
		imageRenderer.color = color;
		base.gameObject.SetActive(value: true);
	}

	public void Hide()
	{
		base.gameObject.SetActive(value: false);
	}
}
