/*
 * Configures one migration offer: description keys, ranges for total and offered units, and a pool
 * of conditions with a count range. Conditions can be ordered through Compare.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "MigrationGeneratorInfo", menuName = "Data/MigrationGeneratorInfo")]
public class MigrationGeneratorInfo : ScriptableObject
{
    public string[] offerDescriptionKeys = null;
    public Vector2Int unitsTotalMinMax = Vector2Int.zero;
    public Vector2Int unitsOfferMinMax = Vector2Int.zero;
    public Condition[] conditions = null;
    public Vector2Int conditionMinMax;
    public bool forceIncludeHappiness = false;

    [Serializable]
    public struct Condition
    {
        public ConditionType type;
        public float happinessMin;
        public EBuildingType buildingType;
        public int buildingsMin;
        public EResourceType resourceType;
        [UnityEngine.Serialization.FormerlySerializedAs("resourcesMin")]
        public int resourceConsumption;

        /// <summary>
        /// Orders by condition type first, then by the single field that type uses: happiness
        /// threshold, building type or resource type. Type None ties at 0. Other fields are
        /// ignored, so two Building conditions that differ only in buildingsMin compare equal.
        /// </summary>
        public static int Compare(Condition a, Condition b)
        {
           int result = a.type.CompareTo(b.type);
            if (result != 0)
            {
                return result;
            }
            if (a.type == ConditionType.Happiness)
            {
                return a.happinessMin.CompareTo(b.happinessMin);
            }
            if (a.type == ConditionType.Building)
            {
                return a.buildingType.CompareTo(b.buildingType);
            }
            if (a.type == ConditionType.Resource)
            {
                return a.resourceType.CompareTo(b.resourceType);
            }
            return 0;
        }
    }

    public enum ConditionType : byte
    {
        None = 0,
        Happiness = 1,
        Building = 2,
        Resource = 3
    }
}
