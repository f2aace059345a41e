/*
 * Chooses which sprite array to draw for a terrain tile. Neighbour-dependent variants take
 * priority: a four-character key built from the tile's edge neighbours is matched through
 * HelperTools.GetConnectedObject. Otherwise position-based single variants are used: one array for
 * every tile, four arrays tiled in a 2x2 pattern by coordinate parity, or any other count indexed
 * by Location.OffsetXY. TerrainSpritesSet adds an id, sorting-order settings and an animation
 * speed to the same data.
 */
using System;
using UnityEngine;

[Serializable]
public class TerrainSprites
{
	public bool IsEmpty => singleVariantSprites.Length == 0 && neighborsVariantSprites.Length == 0;

	[SerializeField]
	protected SpriteArray[] singleVariantSprites;

	[SerializeField]
	protected SpriteArray[] neighborsVariantSprites;

	public SpriteArray[] GetSprites()
	{
		if (singleVariantSprites.Length != 0)
		{
			return singleVariantSprites;
		}

		if (neighborsVariantSprites.Length != 0)
		{
			return neighborsVariantSprites;
		}

		return null;
	}

	public Sprite GetPreviewSprite()
	{
		var spriteArrays = GetSprites();
		// Uses the first sprite of the last array in whichever list GetSprites picks.
		return spriteArrays[spriteArrays.Length - 1].sprites[0];
	}

	private SpriteArray GetSprites(string[] mask)
	{
		if (neighborsVariantSprites.Length == 1)
		{
			return neighborsVariantSprites[0];
		}

		// The key reads the four cells that share an edge with the centre of the 3x3 mask, in the
		// order [2][1], [1][2], [0][1], [1][0]. A single neighbour variant skips the key.
		var maskString = (mask[2][1] == '1' ? "1" : "0") + (mask[1][2] == '1' ? "1" : "0") + (mask[0][1] == '1' ? "1" : "0") + (mask[1][0] == '1' ? "1" : "0");
		return HelperTools.GetConnectedObject(neighborsVariantSprites, maskString);
	}

	private SpriteArray GetSprites(bool[,] mask)
	{
		if (neighborsVariantSprites.Length == 1)
		{
			return neighborsVariantSprites[0];
		}

		var maskString = (mask[2, 1] ? "1" : "0") + (mask[1, 2] ? "1" : "0") + (mask[0, 1] ? "1" : "0") + (mask[1, 0] ? "1" : "0");
		return HelperTools.GetConnectedObject(neighborsVariantSprites, maskString);
	}

	public SpriteArray GetSprites(Location location, string[] mask)
	{
		if (singleVariantSprites == null && neighborsVariantSprites == null)
		{
			return null;
		}

		if (neighborsVariantSprites.Length != 0)
		{
			return GetSprites(mask);
		}

		if (singleVariantSprites.Length == 1)
		{
			return singleVariantSprites[0];
		}

		// With four variants, even/even x,y uses 0, odd/even uses 1, even/odd uses 2 and odd/odd
		// uses 3; for example, (3,4) gives 1.
		if (singleVariantSprites.Length == 4)
		{
			if (location.x % 2 == 0 && location.y % 2 == 0)
			{
				return singleVariantSprites[0];
			}

			if (location.x % 2 == 1 && location.y % 2 == 0)
			{
				return singleVariantSprites[1];
			}

			if (location.x % 2 == 0 && location.y % 2 == 1)
			{
				return singleVariantSprites[2];
			}

			return singleVariantSprites[3];
		}

		if (singleVariantSprites.Length != 0)
		{
			return singleVariantSprites[location.OffsetXY(singleVariantSprites.Length)];
		}

		return null;
	}

	/// <summary>
	/// Same selection as the string-mask overload, but the neighbour bits come from a bool grid.
	/// </summary>
	public SpriteArray GetSprites(Location location, bool[,] mask)
	{
		if (singleVariantSprites == null && neighborsVariantSprites == null)
		{
			return null;
		}

		if (neighborsVariantSprites.Length != 0)
		{
			return GetSprites(mask);
		}

		if (singleVariantSprites.Length == 1)
		{
			return singleVariantSprites[0];
		}

		if (singleVariantSprites.Length == 4)
		{
			if (location.x % 2 == 0 && location.y % 2 == 0)
			{
				return singleVariantSprites[0];
			}

			if (location.x % 2 == 1 && location.y % 2 == 0)
			{
				return singleVariantSprites[1];
			}

			if (location.x % 2 == 0 && location.y % 2 == 1)
			{
				return singleVariantSprites[2];
			}

			return singleVariantSprites[3];
		}

		if (singleVariantSprites.Length != 0)
		{
			return singleVariantSprites[location.OffsetXY(singleVariantSprites.Length)];
		}

		return null;
	}
}

[Serializable]
public class TerrainSpritesSet : TerrainSprites
{
	public string id;

	public bool positiveSortingOrder;

	public int deltaSortingOrder;

	public int animationSpeed;
}
