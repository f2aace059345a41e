/*
 * Designer asset for terraform transit offers: description keys, terraform options and a min-max
 * count to generate.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TransitTerraformGeneratorInfo", menuName = "Data/TransitTerraformGeneratorInfo")]
public class TransitTerraformGeneratorInfo : ScriptableObject
{
    public string[] offerDescriptionKeys;
    public TerraformOption[] terraformOptions;
    public Vector2Int terraformToGenerateMinMax;
}
