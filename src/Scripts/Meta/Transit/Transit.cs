/*
 * Holds the shared per-map state for transit and terraform generation and drives both each turn.
 * Init must run first: it hashes the map seed, stores the scenario data and the caller's
 * executed-id list, and initialises both parts. SetTurn then regenerates transit offers followed
 * by terraform offers, and Clear resets everything for the next map.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains current state of meta-world where Transit and Terraform rounds are generated and executed
/// carried data must be cleared at the end of each map
/// </summary>
public static partial class Transit
{
    public static bool Inited { get; private set; }
    public static int Turn { get; private set; }
    private static int _mapSeedHash;

    // state
    private static List<int> _executedOfferIds;
    public static List<int> ExecutedOfferIds => _executedOfferIds;

    private static GameEvents.TradingScenarioData _transitScenarioData;

    public static void Init(string mapSeed, GameEvents.TradingScenarioData transitScenarioData, List<TradingInfo> tradingInfos, TransitTerraformInfo terraformInfo, List<int> executedOffersIds, List<Set2<EResourceType, int>> transit_Demands)
    {
        _mapSeedHash = mapSeed.GetStableHashCode();
        // The list is stored by reference, so pruning during recalculation also changes the
        // caller's list.
        _executedOfferIds = executedOffersIds;
        _transitScenarioData = transitScenarioData;

        TransitInit(tradingInfos, transit_Demands);
        TerraformInit(terraformInfo);

        Inited = true;
    }

    public static void Clear()
    {
        _mapSeedHash = 0;
        _executedOfferIds = null;
        _transitScenarioData = null;

        TransitClear();
        TerraformClear();

        Inited = false;
    }

    public static void SetTurn(PlayData playData, int turn, bool[] factors)
    {
        // Without Init the seed and scenario data are unset, so the call only logs an error.
        if (!Inited)
        {
            Debug.LogError("[Transit] is not Inited");
            return;
        }

        Turn = turn;
        if (Turn < 0) Turn = 0;

        TransitUpdateRound(factors);
        TerraformUpdateRound(playData);
    }
}
