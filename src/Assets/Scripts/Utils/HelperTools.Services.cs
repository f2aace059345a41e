/*
 * Wraps Steam user stats for achievement progress, Unity Analytics custom events, the load-failure
 * dialog, sprite creation from PNG bytes and number-key input.
 */
using System.Collections.Generic;
using Steamworks;
using Unity.Services.Analytics;
using UnityEngine;

public static partial class HelperTools
{
    #region Achievements

    // Achievements are Steam stats by name; progress never goes down and check stores it at once.
    public static void Set(ESteamAchievement achievement, int value = 1, bool check = true)
    {
        // Only raises a stat, never lowers it; StoreStats still runs whenever check is true, even
        // if nothing changed.
        if (value > SteamUserStats.GetStatInt(achievement.ToString()))
        {
            SteamUserStats.SetStat(achievement.ToString(), value);
        }
        if (check)
        {
            SteamUserStats.StoreStats();
        }
    }

    public static void Add(ESteamAchievement achievement, int amount = 1)
    {
        // Adds without storing, so the change is stored only by a later StoreStats, such as a Set
        // call with check.
        SteamUserStats.SetStat(achievement.ToString(), SteamUserStats.GetStatInt(achievement.ToString()) + amount);
    }

    #endregion

    #region Services

    public static void SendAnalytics(string eventName, Dictionary<string, object> data)
    {
        AnalyticsService.Instance.CustomData(eventName, data);
    }

    // The save could not be read: say so and go back to the main menu.
    public static void HandleLoadGameException(EGameMode mode, string slotNumber)
    {
        Debug.LogError($"Can't load the {mode} game from slot {slotNumber}: {PlayData.SaveLocation(mode, slotNumber, false)}");
        UIManager.Instance.modalDialog.Show(Localize("LOAD_GAME_ERROR"), Localize("LOAD_GAME_ERROR_DESCRIPTION"), Localize("OK"), () => GameLoader.Instance.LoadMainMenu());
    }

    public static Sprite CreateSprite(byte[] png)
    {
        // LoadImage resizes the texture to the image; the sprite covers it whole, pivoted at the
        // centre at 100 pixels per unit.
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(png);
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
    }

    public static bool GetAlphaKeyDown(out int number)
    {
        // Checks 0 to 9 in order and reports the first key pressed this frame; no key gives -1.
        for (number = 0; number <= 9; number++)
        {
            if (Input.GetKeyDown(KeyCode.Alpha0 + number))
            {
                return true;
            }
        }
        number = -1;
        return false;
    }

    #endregion
}
