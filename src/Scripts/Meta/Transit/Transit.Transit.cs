/*
 * Generates the transit trade offers: buy and sell offers for each resource, with amounts drawn
 * from population-scaled ranges and unit prices taken from price bands that shift with demand and
 * active trading factors. Each round update stores the factor flags and recomputes each resource's
 * band indices. It then regenerates the offers from a generator seeded by the map seed and loop
 * count, so the results are reproducible. TransitRecalculateTradingInfo must run first, because
 * CalculateOffers reads its results by resource type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Transit
{
    // state
    private static readonly int TransitSeed = "Transit".GetStableHashCode();
    private const int TRANSIT_ROUNDSTOLOOP = 2;
    public static int TransitRound { get; private set; }
    public static int TransitLoops { get; private set; }
    private static int? _transitLastGeneratorHash;
    private static readonly int TradingSeed = "Trading".GetStableHashCode();
    private static List<TradingInfo> _tradingInfos;
    private static bool[] _tradingFactors;
    private static Dictionary<EResourceType, TransitCalculatedInfo> _transitCalculatedInfos = new Dictionary<EResourceType, TransitCalculatedInfo>();
    private static List<TransitOffer> _transitOffers = new List<TransitOffer>();
    public static List<TransitOffer> TransitOpenOffers => _transitOffers.Where(o => !_executedOfferIds.Contains(o.id)).ToList();
    public static List<TransitOffer> TransitExecutedOffers => _transitOffers.Where(o => _executedOfferIds.Contains(o.id)).ToList();

    private static List<Set2<EResourceType, int>> _transit_Demands;
    public static int DemandFactor(EResourceType resourceType) => _transit_Demands.GetByValue1(resourceType);

    private static void TransitInit(List<TradingInfo> tradingInfos, List<Set2<EResourceType, int>> transit_Demands)
    {
        TransitClear();
        _transit_Demands = transit_Demands;
        _tradingInfos = tradingInfos;
    }

    private static void TransitClear()
    {
        _transit_Demands = null;
        _tradingInfos = null;
        // This is an empty array rather than null, so the Length check in
        // TransitRecalculateTradingInfo works before the first round update.
        _tradingFactors = new bool[0];

        _transitCalculatedInfos.Clear();
        _transitOffers.Clear();

        TransitRound = -1;
    }

    /// <summary>
    /// Returns false when no scenario data is set, for example after Clear.
    /// </summary>
    public static bool TransitHasRefreshRound(int displayTurn, int population) => _transitScenarioData != null ? _transitScenarioData.HasRefresh(displayTurn, population) : false;

    private static void TransitUpdateRound(bool[] factors) // main
    {
        _tradingFactors = factors;
        TransitRecalculateOffers();
    }

    private static void TransitRecalculateOffers()
    {
        TransitRecalculateTradingInfo();

        _transitScenarioData.GetGeneratedInfoTrade(out var generatorTrade, out int population, out int loops);
        var generatorHash = _mapSeedHash + TransitSeed + loops * 1234567;

        // Offers are cleared before the null-generator check, so a missing generator leaves no
        // transit offers.
        _transitOffers.Clear();
        _transitLastGeneratorHash ??= generatorHash;
        // When the hash changes, ids strictly between 0 and 2000000 leave the executed list.
        // Terraform ids start at 3000000 and are kept.
        if (_transitLastGeneratorHash != generatorHash)
        {
            _transitLastGeneratorHash = generatorHash;
            // OLD Transit offers with Id > 0 && Id < 2 000 000 remove from executed list, they should be already executed.
            _executedOfferIds.RemoveAll(id => id > 0 && id < 1000000 * 2);
        }

        if (generatorTrade == null)
            return;

        // trading rounds generation
        var state = UnityEngine.Random.state;
        UnityEngine.Random.InitState(generatorHash);

        CalculateOffers(ETradingType.Buy, generatorTrade.rangesBuy, generatorTrade.normalBuyPricesRange);
        CalculateOffers(ETradingType.Sell, generatorTrade.rangesSell, generatorTrade.normalSellPricesRange);

        UnityEngine.Random.state = state;

        void CalculateOffers(ETradingType type, List<Set3<EResourceType, Vector2, Vector2>> ranges, Vector2 normalPricesRange)
        {
            // offerIndex is local to each call, so Buy and Sell both count from 0. The type
            // multiplier in AddOffer keeps their ids apart.
            int offerIndex = 0;
            for (int eri = 0; eri < ranges.Count; eri++)
            {
                // Counts offers for this resource only. It resets for each range entry and caps at
                // 7 buy or 5 sell offers.
                int createdResourceTypes = 0;
                var resType = ranges[eri].value1;
                var tradingInfo = _transitCalculatedInfos[resType].tradingInfo;
                // Total volume for this resource: a random fraction between value2.x and value2.y,
                // scaled by population.
                int available = Mathf.RoundToInt(UnityEngine.Random.Range(ranges[eri].value2.x, ranges[eri].value2.y) * population).RoundSmart(1);
                if (GameManager.Instance.PlayData.IsColonySpecialistActive(ESpecialist.Logistician))
                    available = Mathf.RoundToInt((float)available * GameManager.Instance.PlayData.GetSpecialistInfo(ESpecialist.Logistician).value1).RoundSmart(1);

                // Places two split points inside the value2 span at the fractions in
                // normalPricesRange. With value2 (0.1, 0.3), fractions (0.25, 0.75) and population
                // 100 they are 15 and 25. Volume up to 15 is offered at lower price bands, 15 to
                // 25 at normal bands, and above 25 at higher ones.
                var normalRange = new Vector2Int(Mathf.RoundToInt(((ranges[eri].value2.y - ranges[eri].value2.x) * normalPricesRange.x + ranges[eri].value2.x) * population), Mathf.RoundToInt(((ranges[eri].value2.y - ranges[eri].value2.x) * normalPricesRange.y + ranges[eri].value2.x) * population));

                var amountPerCapacity = tradingInfo.AmountPerCapacity(type == ETradingType.Buy);
                // Per-offer amount limits: value3 scaled by the resource's amount per capacity for
                // this direction.
                var amountMinMax = new Vector2Int(Mathf.RoundToInt(ranges[eri].value3.x * amountPerCapacity), Mathf.RoundToInt(ranges[eri].value3.y * amountPerCapacity));
                // A zero maximum allows no offer, so the resource is logged and skipped.
                if (amountMinMax.y == 0)
                {
                    Debug.LogError("trade offer generation error - volume is 0!");
                    continue;
                }

                // priceOffset, amountToGenerate
                var priceOffsets = new List<(int, int)>();

                // -1 BUY
                int amount = Mathf.Min(available, normalRange.x);
                // Each band is kept only if its volume reaches the minimum offer amount.
                if (amount >= amountMinMax.x)
                    priceOffsets.Add((-1, amount));

                // 0 NORMAL
                amount = Mathf.Min(available, normalRange.y) - normalRange.x;
                if (amount >= amountMinMax.x)
                    priceOffsets.Add((0, amount));

                // 1 SELL
                amount = available - normalRange.y;
                if (amount >= amountMinMax.x)
                    priceOffsets.Add((1, amount));

                foreach (var priceOffset in priceOffsets)
                {
                    // available is reused as the volume left in the current band.
                    available = priceOffset.Item2;

                    while (available > 0)
                    {
                        if (createdResourceTypes >= (type == ETradingType.Buy ? 7 : 5))
                            break;

                        // The +1 makes the maximum reachable, because integer Range excludes its
                        // upper bound. The clamp keeps the rounded value inside the limits.
                        var amountToAdd = UnityEngine.Random.Range(amountMinMax.x, amountMinMax.y + 1).RoundSmart(1);
                        amountToAdd = Mathf.Clamp(amountToAdd, amountMinMax.x, amountMinMax.y);

                        // If the draw exceeds what is left, the remainder becomes the offer; a
                        // remainder below the minimum ends this band.
                        if (available - amountToAdd < 0)
                        {
                            if (available < amountMinMax.x)
                                break;
                            amountToAdd = available;
                        }

                        // Prevents an unusable leftover. With 8 left, minimum 4, maximum 8 and a
                        // draw of 5, the remaining 3 would be too small, so this offer takes
                        // min(8, 8) = 8.
                        if (available - amountToAdd < amountMinMax.x)
                            amountToAdd = Mathf.Min(available, amountMinMax.y);

                        var coef = priceOffset.Item1;

                        available -= amountToAdd;

                        var createdResource = new TransitOffer.Resource()
                        {
                            type = resType,
                            amount = amountToAdd,
                            price = amountToAdd * CalculateResourceUnitPrice(resType, coef, out int mood),
                            mood = mood
                        };

                        AddOffer(new List<TransitOffer.Resource>() { createdResource });
                        createdResourceTypes++;
                    }
                }
            }

            // Starts from the resource's calculated band and moves one band per priceCoef step, in
            // opposite directions for Buy and Sell. The result is clamped to the table.
            int CalculateResourceUnitPrice(EResourceType resType, int priceCoef, out int mood) // priceCoef: -1 - Lower, 0 - Normal, 1 - Higher
            {
                var resInfo = _transitCalculatedInfos[resType].tradingInfo;
                int rangeIndex = _transitCalculatedInfos[resType].RangeIndex(type); // normal index (caluclating with factors)
                rangeIndex += type == ETradingType.Buy ? -priceCoef : priceCoef; // price higher
                var priceRanges = resInfo.Ranges(type == ETradingType.Buy);
                rangeIndex = Mathf.Clamp(rangeIndex, 0, priceRanges.Length - 1);
                // Picks an integer in the band, inclusive at both ends, then rounds it to the
                // nearest multiple of rounding. Band (100, 140), rounding 10 and a draw of 123
                // give 120.
                var price = Mathf.RoundToInt(UnityEngine.Random.Range(priceRanges[rangeIndex].x, priceRanges[rangeIndex].y + 1) / (float)resInfo.rounding) * resInfo.rounding;
                // Mood is read from the final rounded price.
                mood = resInfo.GetMoodFromPriceRanges(type == ETradingType.Buy, price);
                return price;
            }

            void AddOffer(List<TransitOffer.Resource> resourcesToAdd)
            {
                resourcesToAdd.Sort(TransitOffer.Resource.Compare);
                // The id is 1000000 times the trading type plus a running index. Depots is the
                // rounded-up sum of amount over capacity, so amount 150 at 100 per capacity needs
                // 2.
                var offer = new TransitOffer()
                {
                    id = 1000000 * (int)type + offerIndex++,
                    round = TransitRound,
                    tradingType = type,
                    resources = resourcesToAdd,
                    depots = Mathf.CeilToInt(resourcesToAdd.Sum(rs => (float)rs.amount / (float)_transitCalculatedInfos[rs.type].tradingInfo.AmountPerCapacity(type == ETradingType.Buy))),
                };
                _transitOffers.Add(offer);
            }
        }
    }

    private static void TransitRecalculateTradingInfo()
    {
        var state = UnityEngine.Random.state;
        // Seeded per round and loop. The previous Random.state is restored afterwards.
        UnityEngine.Random.InitState(_mapSeedHash + TradingSeed + TransitRound + TransitLoops * 1234567);

        _transitCalculatedInfos.Clear();
        foreach (var i in _tradingInfos)
        {
            // Demand becomes mood points, then each factor flagged active adds its value. Factor
            // types beyond the end of the flag array are ignored.
            var moodPoints = DemandToMoodPoints(DemandFactor(i.resourceType));

            foreach (var fac in i.factors)
                if (_tradingFactors.Length > (int)fac.type && _tradingFactors[(int)fac.type])
                    moodPoints += fac.value;

            // Both indices start at the normal band and shift by the mood points. They are clamped
            // separately because the buy and sell tables can differ in length.
            var rangeBuy = Mathf.Clamp(i.normalRangeIndex + moodPoints, 0, i.rangesBuy.Length - 1);
            var rangeSell = Mathf.Clamp(i.normalRangeIndex + moodPoints, 0, i.rangesSell.Length - 1);
            // Dictionary.Add throws if two trading infos share a resource type.
            _transitCalculatedInfos.Add(i.resourceType, new TransitCalculatedInfo(i.resourceType, rangeBuy, rangeSell, i));
        }
        UnityEngine.Random.state = state;
    }

    /// <summary>
    /// Integer division truncates toward zero: demand 13 gives 2, and -13 gives -2.
    /// </summary>
    public static int DemandToMoodPoints(int demand) => demand / 0x6;

    public struct TransitOffer
    {
        public int id;
        public int round;
        public ETradingType tradingType;
        public int depots;
        public string descriptionKey;
        public List<Resource> resources;
        public int TotalPrice => resources.Sum(r => r.price);

        public struct Resource
        {
            public EResourceType type;
            public int amount;
            public int price;
            public int mood;
            /// <summary>
            /// Integer division, so any remainder of price over amount is dropped.
            /// </summary>
            public int PricePerUnit => price / amount;
            public static int Compare(Resource a, Resource b) => a.type.CompareTo(b.type);
        }
    }

    public struct TransitCalculatedInfo
    {
        public EResourceType type;
        public int rangeIndexBuy;
        public int rangeIndexSell;
        public TradingInfo tradingInfo;

        public TransitCalculatedInfo(EResourceType type, int rangeIndexBuy, int rangeIndexSell, TradingInfo tradingInfo)
        {
            this.type = type;
            this.rangeIndexBuy = rangeIndexBuy;
            this.rangeIndexSell = rangeIndexSell;
            this.tradingInfo = tradingInfo;
        }

        public int RangeIndex(ETradingType type) => type == ETradingType.Buy ? rangeIndexBuy : rangeIndexSell;
    }
}
