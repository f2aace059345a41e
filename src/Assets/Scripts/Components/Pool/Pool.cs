using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Performance increasing class that resuses existing instances, instead of destroying and
/// re-instantiating new objects every time they are needed. This class should be populated via a
/// registration class that's saved as a Unity Prefab. This prefab should be included in the
/// scene, when scene is opened.
/// </summary>
public static class Pool
{
    /// <summary>
    /// Dictionary that holds all pools with string keys.
    /// </summary>
    static Dictionary<string, SubPool> pools = new Dictionary<string, SubPool>();

    /// <summary>
    /// Registers a new pool into the system.
    /// </summary>
    public static void Register(string id, Transform parent, GameObject prefab, int initCount)
    {
        if (pools.ContainsKey(id))
        {
            Debug.LogError("[Pool] pool id duplicate! : " + id);
            return;
        }

        pools.Add(id, new SubPool(parent, prefab, initCount));
    }

    /// <summary>
    /// Unregisters a pool and destroys all items in it.
    /// This should only be done when clean-up is needed e.g. scene shutdown.
    /// </summary>
    public static void Unregister(string id)
    {
        if (pools.ContainsKey(id))
        {
            pools[id].Kill();
            pools.Remove(id);
        }
    }

    /// <summary>
    /// Gets an item from the pool with components of type T.
    /// </summary>
    public static T Get< T>(string id) where T : Component
    {
        if (pools.ContainsKey(id))
        {
            return pools[id].Get().GetComponent<T>();
        }

        Debug.LogError($"[Pool] pool with id [{id}] is missing!");
        return null;
    }

    /// <summary>
    /// Gets a gameobject from the pool.
    /// </summary>
    public static GameObject Get(string id)
    {
        if (pools.ContainsKey(id))
        {
            return pools[id].Get();
        }

        Debug.LogError($"[Pool] pool with id [{id}] is missing!");
        return null;
    }

    public static void Set(string id, GameObject item, bool resetParent = false)
    {
        if (pools.ContainsKey(id))
        {
            pools[id].Set(item, resetParent);
        }
        else
        {
            GameObject.Destroy(item);
        }
    }

    #region Constant Ids

    public const string ID_TileTop = "TileTop";
    public const string ID_TileBigShadow = "TileBigShadow";
    public const string ID_TileBottom = "TileBottom";
    public const string ID_TileOutline = "TileOutline";
    public const string ID_TileIcon = "TileIcon";
    public const string ID_TileIcon2 = "TileIcon2";
    public const string ID_TileBack = "TileBack";
    public const string ID_TileText = "TileText";
    public const string ID_TileTextB = "TileTextB";
    public const string ID_TileTextJumping = "TileTextJumping";
    public const string ID_TileCanvas = "TileCanvas";
    public const string ID_TileInfographics = "TileInfographics";
    public const string ID_BuildDisplay = "BuildDisplay";
    public const string ID_ConstructionDisplay = "ConstructionDisplay";
    public const string ID_MigrationShuttle = "MigrationShuttle";
    public const string ID_FallingCargo = "FallingCargo";
    public const string ID_FallingTerraform = "FallingTerraform";
    public const string ID_TradeShuttle = "TradeShuttle";
    public const string ID_Anomaly = "Anomaly";
    public const string ID_TileFX = "TileFX";
    public const string ID_TerraformAnim = "TerraformAnim";

    // UI
    public const string ID_UI_ModalDialogView = "ModalDialogView";
    public const string ID_UI_ModalDialog_ScenarioVictory = "ModalDialog_ScenarioVictory";
    public const string ID_UI_InfoBonusIcon = "InfoBonusIcon";
    public const string ID_UI_TechItemInfo = "TechItemInfo";
    public const string ID_UI_TransitOffer = "TransitOffer";
    public const string ID_UI_TransitOfferTerraform = "TransitOfferTerraform";
    public const string ID_UI_TransitOfferUnit = "TransitOfferUnit";
    public const string ID_UI_TransitFilter = "TransitFilter";
    public const string ID_UI_BookTrade_Offer = "BookTrade_Offer";
    #endregion
}
