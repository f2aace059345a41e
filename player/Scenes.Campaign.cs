// The "Campaign" and "Dialogue" scenes, as the player lays them out (see Scenes.cs).
using UnityEngine;

public static partial class Scenes
{
    private static void Campaign()
    {
        Add<global::Campaign.CampaignUI>("CampaignUI");
    }

    private static void Dialogue()
    {
        Add<DialogueLoader>("DialogueLoader");
    }
}
