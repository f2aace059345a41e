/*
 * Builds the terraform offers for the current map from the scenario generator, scaling the number
 * of offers by population. Generation is seeded from the map seed and the scenario loop count, so
 * every recalculation within one loop reproduces the same offers. Init stores the terraform info,
 * Clear resets it, and each round update regenerates the list. Open and executed views filter the
 * offers against the executed-id list shared with the rest of the class, and a new generator hash
 * prunes old terraform ids from that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Transit
{
    // state
    private static readonly int TerraformSeed = "Terraform".GetStableHashCode();
    private const int TERRAFORM_ROUNDSTOLOOP = 3;
    public static int TerraformRound { get; private set; }
    public static int TerraformLoops { get; private set; }
    private static int? _terraformLastGeneratorHash;
    private static readonly List<TerraformOffer> _terraformOffers = new List<TerraformOffer>();
    /// <summary>
    /// Each access builds a new list. An offer counts as executed once its id is in the shared
    /// executed-id list.
    /// </summary>
    public static List<TerraformOffer> TerraformOpenOffers => _terraformOffers.Where(o => !_executedOfferIds.Contains(o.id)).ToList();
    public static List<TerraformOffer> TerraformExecutedOffers => _terraformOffers.Where(o => _executedOfferIds.Contains(o.id)).ToList();

    private static TransitTerraformInfo _terraformInfo;
    private static TransitTerraformInfo.Round _terraformRoundInfo;

    private static void TerraformInit(TransitTerraformInfo terraformInfo)
    {
        TerraformClear();
        _terraformInfo = terraformInfo;
    }

    private static void TerraformClear()
    {
        _terraformInfo = null;

        _terraformOffers.Clear();

        TerraformRound = -1;
    }

    private static void TerraformUpdateRound(PlayData playData) // main
    {
        TerraformRecalculateOffers(playData);
    }

    private static void TerraformRecalculateOffers(PlayData playData)
    {
        _transitScenarioData.GetGeneratedInfoTerraform(out var generatorTerraform, out var population, out int loops);
        // Population above 200 is treated as 200, which bounds how many offers can be generated.
        population = Mathf.Min(200, population);

        // Returning here leaves the previous offers in place, because the list is cleared only
        // after this check.
        if (generatorTerraform == null)
            return;

        // The hash changes only with the map seed or the loop count, so reseeding within one loop
        // reproduces identical offers.
        var generatorHash = _mapSeedHash + TerraformSeed + loops * 1234567;

        _terraformOffers.Clear();
        // The first call only records the hash; pruning happens only when a later call sees a
        // different one.
        _terraformLastGeneratorHash ??= generatorHash;
        if (_terraformLastGeneratorHash != generatorHash)
        {
            _terraformLastGeneratorHash = generatorHash;
            // OLD Terraform offers with Id > 2 000 000 remove from executed list, they should be already executed.
            _executedOfferIds.RemoveAll(id => id > 2000000);
        }

        // Saving and restoring Random.state keeps this seeded generation from shifting the global
        // random sequence.
        var state = UnityEngine.Random.state;
        UnityEngine.Random.InitState(generatorHash);

        int indexShift = 0;
        foreach (var m in generatorTerraform.ToGenerateList)
        {
            // Integer Range excludes its upper bound. With value1 of (0.01, 0.03) and population
            // 200 this is Range(2, 6), giving 2 to 5 offers from this group.
            var value = UnityEngine.Random.Range(Mathf.RoundToInt(m.value1.x * population), Mathf.RoundToInt(m.value1.y * population));
            for (int i = 0; i < value; i++)
            {
                var pattern = m.value2.GenerateOne();

                // Ids start at 3000000 and count up across all groups, which keeps them above the
                // 2000000 threshold used when pruning.
                var offer = new TerraformOffer()
                {
                    terraformPattern = pattern,
                    resourcesPrices = pattern.GenerateTerraformPrice(DataManager.Instance, playData, DataManager.Instance.GetTradingData(EResourceType.TerraTech).cost),

                    id = 3000000 + indexShift++,
                    round = TerraformRound,
                    depots = 1,
                };

                _terraformOffers.Add(offer);
            }
        }
        UnityEngine.Random.state = state;
    }

    public struct TerraformOffer
    {
        public int id;
        public int round;
        public TerraformPattern terraformPattern;
        public List<ResourceAmount> resourcesPrices;
        public int depots;
        public string descriptionKey;

        public struct ResourceAmount
        {
            public EResourceType type;
            public int amount;

            public ResourceAmount(EResourceType type, int price)
            {
                this.type = type;
                this.amount = price;
            }

            public static int Compare(ResourceAmount a, ResourceAmount b) => a.type.CompareTo(b.type);
        }
    }
}
