/*
 * Describes one terraform action: its icons, its cost (a flat price, a price multiplier, or both,
 * read by the pattern pricing) and per-terrain lookup tables that give the resulting terrain and
 * animation. Both tables are indexed by the input terrain's enum value, and inputs past the end of
 * a table fall back to None.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Terraforming", menuName = "Terraforming/Terraformation")]
public class TerraformInfo : ScriptableObject
{
    public ETerraformType type;

    public Sprite icon;
    public Sprite specialLevelIcon;
    public Sprite disabledIcon;

    [SerializeField]
    private ETerrainType[] terraformingTypes;
    [SerializeField]
    private ETerraformAnim[] terraformAnims;

    [SerializeField]
    private List<ETerrainType> requiredTerrains;
    //指定的地形类别

    [Header("Cost values")]
    public int price;
    /// <summary>
    /// A value above zero makes this type multiply a pattern's price instead of adding to it.
    /// </summary>
    public float priceModifier;

    public bool HasPrice
    {
        get
        {
            return price > 0;
        }
    }

    public bool HasModifier
    {
        get
        {
            return priceModifier > 0;
        }
    }

    public string Title
    {
        get
        {
            return I2.Loc.LocalizationManager.GetTranslation("Terraformation/" + type.ToString().ToUpper());
        }
    }

    public ETerrainType GetTerraformedTerrain(ETerrainType inputTerrain, bool hasSolidFloor, bool isUnderground, bool isPreview, bool isExplored)
    {
        // Rejects inputs past the end of the table and, when the required list is non-empty,
        // inputs not in it.
        if ((int)inputTerrain >= terraformingTypes.Length || requiredTerrains.Count > 0 && !requiredTerrains.Contains(inputTerrain))
        {
            return ETerrainType.None;
        }
        else
        {
            ETerrainType convertedTerrain = terraformingTypes[(int)inputTerrain];

            if (!isUnderground)
            {
                return convertedTerrain;
            }
            else
            {
                //Convert terraform for dig blocks for underground
                if (convertedTerrain == ETerrainType.Sand || convertedTerrain == ETerrainType.Ground || convertedTerrain == ETerrainType.Wasteland)
                {
                    convertedTerrain = ETerrainType.FloorUndefined;
                }

                //Convert undefined floor type to floor or solid
                if (convertedTerrain == ETerrainType.FloorUndefined)
                {
                    //Always show floue undefined in preview (even for explored if location wasn't visited
                    if (isPreview && !isExplored)
                    {
                        return ETerrainType.FloorUndefined;
                    }

                    if (hasSolidFloor == false)
                    {
                        return ETerrainType.Floor;
                    }
                    else
                    {
                        return ETerrainType.FloorSolid;
                    }
                }
                else
                {
                    return convertedTerrain;
                }
            }
        }
    }

    /// <summary>
    /// Looks up the animation by input terrain without the requiredTerrains check, so it can return
    /// an animation for an input that GetTerraformedTerrain rejects.
    /// </summary>
    public ETerraformAnim GetTerraformAnim(ETerrainType inputTerrain)
    {
        if ((int)inputTerrain < this.terraformAnims.Length)
        {
            return terraformAnims[(int)inputTerrain];
        }
        else
        {
            return ETerraformAnim.None;
        }
    }
}
