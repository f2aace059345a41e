/*
 * Draws a terraform pattern as a grid of pooled tile widgets and passes toggle changes, together
 * with the pattern, to a callback. Init must run before OnToggleSelect or
 * RefreshTransformRectSize, since both read the pattern and the callback that Init stores.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PatternDisplayUI : MonoBehaviour
{
	[SerializeField] GameObject terraformTileUIPrefab = null;
	[SerializeField] GridLayoutGroup gridLayout = null;
	[SerializeField] Toggle toggle = null;
	[SerializeField] TerraformTileUI[] tilesUIPool = null;

	List<TerraformTileUI> tilesUI = new List<TerraformTileUI>();

	TerraformPattern data = null;

	UnityAction<bool, TerraformPattern> onPatternSelect = null;

	public void Init(TerraformPattern terraformData, ToggleGroup toggleGroup, UnityAction<bool, TerraformPattern> onPatternSelect, bool setAsFirstSibling = true)
	{
		this.onPatternSelect = onPatternSelect;
		data = terraformData;

		if (toggle != null)
		{
			toggle.group = toggleGroup;
		}

		gridLayout.constraintCount = terraformData.Height;
		int height = terraformData.Height;
		int width = terraformData.Width;
		int totalNum = width * height;
		// The pool must hold at least width × height tiles, because tilesUI is then indexed by y *
		// width + x.
		RefreshTilesPool(totalNum);

		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				var index = y * width + x;
				var tileUI = tilesUI[index];
				var terraformInfo = DataManager.Instance.GetTerraformInfo(terraformData.GetTerraformElement(y, x));

				// The flag alternates like a checkerboard: with an even width, odd rows add 1, so
				// width 2 gives true,false then false,true; odd widths already alternate from row
				// to row.
				tileUI.Init(terraformInfo, ((index + (width % 2 == 0 && y % 2 == 1 ? 1 : 0)) % 2 == 0));
			}
		}

		if (setAsFirstSibling)
		{
			transform.SetAsFirstSibling();
		}
	}

	/// <summary>
	/// Activates the first elementsNum pooled tiles in order and hides the rest.
	/// </summary>
	void RefreshTilesPool(int elementsNum)
    {
		tilesUI.Clear();
		for (int i = 0; i < tilesUIPool.Length; i++)
        {
			if(i < elementsNum)
            {
				tilesUIPool[i].gameObject.SetActive(true);
				tilesUI.Add(tilesUIPool[i]);
            }
            else
            {
				tilesUIPool[i].gameObject.SetActive(false);
            }
        }
    }

	public void OnToggleSelect(bool isActive)
	{
		onPatternSelect.Invoke(isActive, data);
	}

	public void RefreshTransformRectSize()
	{
		// Example: a 3 × 2 pattern with 40 × 40 cells gives 120 × 80; without data the size is one
		// cell.
		Vector2 size = data != null ? new Vector2(data.Width, data.Height) : Vector2.one;
		size.Scale(gridLayout.cellSize);
		transform.ToRect().sizeDelta = size;
	}
}
