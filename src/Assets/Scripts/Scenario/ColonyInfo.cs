/*
 * Holds the colony's tuning tables: per-level data, specialists offered within level ranges, loan
 * and party offers, and population-based curves for happiness events and terraform price
 * inflation. Level lookups are clamped, specialists are filtered or searched in order, and curve
 * values come from linear interpolation inside the matching population interval.
 */
using SIDGIN.Common;
using System.Linq;
using UnityEngine;


[CreateAssetMenu(fileName = "ColonyInfo", menuName = "Data/ColonyInfo")]
public class ColonyInfo : ScriptableObject
{
    [SerializeField]
    private Level[] levels = default;
    [SerializeField]
    private Specialist[] specialists = default;
    public Loan[] loans;
    public Party[] parties;

    [System.Serializable]
    public class Level
    {
        public int units;
        public int specialistsToDrop;
        public Sprite banner;
        public System.Collections.Generic.List<EColonyMechanics> colonyMechanics = new System.Collections.Generic.List<EColonyMechanics>();
        public System.Collections.Generic.List<Set2<EResourceType, int>> resourceRewards = new System.Collections.Generic.List<Set2<EResourceType, int>>();

        /// <summary>
        /// Names are read from the key MECH_ plus the upper-cased enum name in the Colony_info
        /// category. Descriptions use a full path key with a null category.
        /// </summary>
        public static string GetMechanicsName(EColonyMechanics mechanics)
        {
            return ("MECH_" + mechanics.ToString().ToUpper()).Localize(ELocalizationCategory.Colony_info);
        }

        public static string GetMechanicsDescription(EColonyMechanics mechanics)
        {
            return ("Colony info/MECH_D_" + mechanics.ToString().ToUpper()).Localize((string)null);
        }
    }

    [System.Serializable]
    public class Specialist
    {
        public ESpecialist specialty;
        /// <summary>
        /// Inclusive at both ends: x is the first and y the last colony level at which
        /// GetSpecialists returns this specialist.
        /// </summary>
        public Vector2Int levelsRange;
        public Sprite sprite;

        public float value1;
        public float value2;

        public string Specialty => ("Specialists/" + specialty.ToString().ToUpper()).Localize((string)null);
        /// <summary>
        /// The localized description is a format string that receives value1 as {0} and value2 as
        /// {1}.
        /// </summary>
        public string Description => string.Format(("Specialists/DESC_" + specialty.ToString().ToUpper()).Localize((string)null), value1, value2);
    }

    [System.Serializable]
    public class Loan
    {
        [Tooltip("Minimum loan body size")]
        public int bodyMin;
        [Tooltip("Loan body size (Coef * Population)")]
        public int bodyCoef;
        public int turns;
        public float rate;
        public bool needSpecialist;
        public ESpecialist specialist;
    }

    [System.Serializable]
    public class Party
    {
        public int price;
        public float deltaHappiness;
        public int restTurns;
        public EBuildingType requiredBuilding;
        public bool needSpecialist;
        public ESpecialist specialist;
    }

    public Level GetLevelInfo(int level)
    {
        // Out-of-range levels are clamped, so -1 reads the first entry and any level past the end
        // reads the last. MaxColonyLevel is that last index.
        return levels[Mathf.Clamp(level, 0, levels.Length - 1)];
    }

    public int MaxColonyLevel => levels.Length - 1;

    public Specialist[] GetSpecialists(int level)
    { 
        // Builds a new array on each call.
        return specialists.Where(s => s.levelsRange.x <= level && s.levelsRange.y >= level).ToArray();
    }

    public Specialist GetSpecialist(ESpecialist specialist)
    {
        for (int i = 0; i < specialists.Length; i++)
        {
            // Returns the first entry with the requested specialty, or null when there is none.
            if (specialists[i].specialty == specialist) return specialists[i];
        }
        return null;
    }

    [System.Serializable]
    public struct HappinessInterval
    {
        public Vector2Int populationFromTo;
        public Vector2 happinessFromTo;
        public string captionKey;
        public float GetHappiness(int population)
        {
            // Mathf.Lerp clamps to the two happiness ends. Example: population 150 in the range
            // 100..200, mapped to 0..10, gives 5.
            return Mathf.Lerp(happinessFromTo.x, happinessFromTo.y, (float)(population - populationFromTo.x) / (populationFromTo.y - populationFromTo.x));
        }
    }

    public System.Collections.Generic.List<HappinessInterval> happinessEvents;

    public System.Collections.Generic.List<HappinessInterval> terraformPricesInflation;

    /// <summary>
    /// Uses the first interval whose inclusive population range holds the value. If none does, the
    /// last interval is used, and Lerp clamping gives one of its end values. The result is rounded
    /// to one decimal.
    /// </summary>
    public float GetCurrentTerraformPriceInflation(int population)
    {
        foreach (var interval in terraformPricesInflation)
        {
            if (interval.populationFromTo.x <= population && interval.populationFromTo.y >= population)
                return (float)System.Math.Round(interval.GetHappiness(population), 1);
        }
        return (float)System.Math.Round(terraformPricesInflation[terraformPricesInflation.Count - 1].GetHappiness(population), 1);
    }
}
