/*
 * Saves and loads play and campaign state as JSON text, using Unity's JsonUtility, at paths built
 * by PlayData.SaveLocation and CampaignData.SaveLocation. A play save has a header file, a main
 * file and an undo file, while a campaign save is one file. Deleting a campaign also deletes the
 * campaign-mode play save in the same slot. Every method except the two existence checks catches
 * exceptions, logs them and returns null or nothing, so callers must check loaded results for
 * null.
 */
using System;
using System.IO;
using System.Text;

using UnityEngine;

using Campaign;

public class SaveLoad
{
    /// <summary>
    /// An undo save writes only the full data to the undo path and leaves the header alone, so the
    /// header keeps describing the regular save.
    /// </summary>
    public static void SaveGame(PlayData data, bool undoSave = false)
    {
        try
        {
            if (!undoSave)
            {
                // The first argument selects the header path, matching how the static overload is
                // called with isHeader.
                File.WriteAllText(data.SaveLocation(true, undoSave), JsonUtility.ToJson(data.header));
            }
            File.WriteAllText(data.SaveLocation(false, undoSave), JsonUtility.ToJson(data));
        }
        catch (Exception e)
        {
            // A failed write is only logged, so the caller cannot tell whether the save happened.
            Debug.LogError(e.ToString());
        }
    }
    /// <summary>
    /// Builds the bytes in memory without touching disk; isHeader picks either the header alone or
    /// the whole data.
    /// </summary>
    public static byte[] GetSaveFile(PlayData data, bool isHeader)
    {
        try
        {
            if (isHeader)
                return Encoding.UTF8.GetBytes(JsonUtility.ToJson(data.header));
            return Encoding.UTF8.GetBytes(JsonUtility.ToJson(data));
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            return null;
        }
    }
    public static byte[] GetSaveFile(CampaignData data)
    {
        try
        {
            return Encoding.UTF8.GetBytes(JsonUtility.ToJson(data));
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            return null;
        }
    }
    /// <summary>
    /// Returns the stored file's raw bytes without parsing them.
    /// </summary>
    public static byte[] GetSaveFile(EGameMode mode, string slotNumber, bool isHeader)
    {
        try
        {
            if (isHeader)
                return File.ReadAllBytes(PlayData.SaveLocation(mode, slotNumber, true));
            return File.ReadAllBytes(PlayData.SaveLocation(mode, slotNumber, false));
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            return null;
        }
    }
    public static void SaveCampaign(CampaignData data)
    {

        try
        {
            // The timestamp is set before the write, so the object keeps the new time even if the
            // write then fails.
            data.dateTime = DateTime.Now;
            File.WriteAllText(CampaignData.SaveLocation(data.slotNumber), JsonUtility.ToJson(data));
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    public static CampaignData LoadCampaign(string slot)
    {
        try
        {
            return JsonUtility.FromJson<CampaignData>(File.ReadAllText(CampaignData.SaveLocation(slot), Encoding.UTF8));
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            return null;
        }
    }

    public static void DeleteCampaign(string slot)
    {
        try
        {
            if (HasSavedCampaign(slot))
            {
                File.Delete(CampaignData.SaveLocation(slot));

            }
            // Runs even when no campaign file exists, so a leftover campaign play save is still
            // removed.
            DeleteGame(EGameMode.Campaign, slot);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }
    public static void DeleteGame(EGameMode mode, string slot)
    {
        try
        {
            // Deletes only when both the header and the main file exist, so a slot that holds just
            // an undo file keeps it.
            if (HasSaveGame(mode, slot))
            {
                File.Delete(PlayData.SaveLocation(mode, slot.ToString(), true));
                File.Delete(PlayData.SaveLocation(mode, slot, false));
                File.Delete(PlayData.SaveLocation(mode, slot, false, true));
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }
    /// <summary>
    /// Reads the main file, or the undo file when undoSave is set. It returns null if the file is
    /// missing or the JSON cannot be parsed.
    /// </summary>
    public static PlayData LoadGame(EGameMode mode, string slotNumber, bool undoSave = false)
    {
        try
        {
            return JsonUtility.FromJson<PlayData>(File.ReadAllText(PlayData.SaveLocation(mode, slotNumber, false, undoSave), Encoding.UTF8));
        }
        catch (Exception e)
        {
            Debug.LogError("Caught exception when loading a file:\n\n" + e.ToString());
            return null;
        }
    }
    public static PlayDataHeader LoadHeader(EGameMode mode, string slot)
    {
        try
        {
            return JsonUtility.FromJson<PlayDataHeader>(File.ReadAllText(PlayData.SaveLocation(mode, slot, true), Encoding.UTF8));
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            return null;
        }
    }

    public static bool HasSaveGame(EGameMode mode, string slot, bool undoSave = false)
    {
        if (undoSave == true)
        {
            return File.Exists(PlayData.SaveLocation(mode, slot, false, true));
        }
        // A slot counts as saved only when both its header and its main file exist.
        return File.Exists(PlayData.SaveLocation(mode, slot, true)) && File.Exists(PlayData.SaveLocation(mode, slot, false));
    }
    public static bool HasSavedCampaign(string slot)
    {
        return File.Exists(CampaignData.SaveLocation(slot));
    }
}
