// Names are the localisation term categories.
public enum ELocalizationCategory
{
    None = 0,
    Tooltips,
    Missions,
    Dialogues,
    Buildings,
    Resources,
    Terrains,
    Anomalies,
    Loans,
    Colony_info,
    Loading_tips,
    Terraformation,
    Encyclopedia,
    Tutorial
}
