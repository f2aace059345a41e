/*
 * Holds inspector-set parameters for generating transit offers: which resources may appear, with
 * min-max ranges for total amount, amount per offer and price coefficient, how many resources to
 * generate, and whether one offer may bundle several.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TransitGeneratorInfo", menuName = "Data/TransitGeneratorInfo")]
public class TransitGeneratorInfo : ScriptableObject
{
    public string[] offerDescriptionKeys;
    public ETradingType tradingType;

    [System.Serializable]
    public struct Resource
    {
        public EResourceType type;
        public Vector2Int totalAmountMinMax;
        public Vector2Int offerAmountMinMax;
        public Vector2 priceChangeCoeficientMinMax;
    }
    public Resource[] resources;

    public Vector2Int resourcesToGenerateMinMax;

    public bool severalResourcesInOffer;
    public Vector2Int resourcesInOfferMinMax;
}
