/*
 * Holds the settings for one anomaly type as a Unity asset made from the Data menu. These are the
 * terrain types where it appears hidden or open, the research points it needs, the resources it
 * grants when researched, and the keys and sound used on a visit.
 */
using System.Collections.Generic;

using UnityEngine;
[CreateAssetMenu(fileName = "AnomalyInfo", menuName = "Data/AnomalyInfo")]
public class AnomalyInfo : ScriptableObject
{
    public EAnomalyType type;
    public AnomalyAnimInfo animInfos;
    public List<ETerrainType> terrainsHidden = new List<ETerrainType>();
    public List<ETerrainType> terrainsOpen = new List<ETerrainType>();

    public int pointsToResearch = 4;
    public List<Reward> rewardForResearch = new List<Reward>();

    /// <summary>
    /// Title and Description are looked up from the upper-cased enum name. A type X looks up
    /// TITLE_X and DESCRIPTION_X in the Anomalies category.
    /// </summary>
    public string Title => HelperTools.Localize("TITLE_" + type.ToString().ToUpper(), ELocalizationCategory.Anomalies);
    public string Description => HelperTools.Localize("DESCRIPTION_" + type.ToString().ToUpper(), ELocalizationCategory.Anomalies);
    public string researchCompletionKey;
    public string dialogueMessageId;
    public SoundInfo soundVisiting;

    [System.Serializable]
    public struct Reward
    {
        public EResourceType resourceType;
        public int amount;
    }
}
