/*
 * Draws one terraform tile: the icon is hidden for ETerraformType.None and otherwise shows the
 * info's sprite, while isOdd picks oddColor over mainColor for the background.
 */
using UnityEngine;
using UnityEngine.UI;

public class TerraformTileUI : MonoBehaviour
{
	[SerializeField]
	private Image backgroundImage;

	[SerializeField]
	private Image iconImage;

	[SerializeField]
	private Color mainColor;

	[SerializeField]
	private Color oddColor;

	public void Init(TerraformInfo terraformInfo, bool isOdd)
	{
		if (terraformInfo.type == ETerraformType.None)
		{
			iconImage.enabled = false;
		}
		else
		{
			iconImage.sprite = terraformInfo.icon;
			iconImage.enabled = true;
		}
		backgroundImage.color = ((!isOdd) ? mainColor : oddColor);
	}
}
