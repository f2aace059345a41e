/*
 * Keeps trade and terraform offer generators, each for a band of population, and the turn and
 * population of the last refresh. HasRefresh decides from startingTurn and the refreshFrequency of
 * the trade generator that fits the population whether a turn refreshes. TryRefresh then records
 * that turn and population. GetGeneratedInfoTrade and GetGeneratedInfoTerraform return the
 * generator that fits the recorded population, unless TestingPopup.Instance supplies its own
 * values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameEvents
{
    [System.Serializable]
    public class TradingScenarioData : EventsData
    {
        [System.Serializable]
        public class GeneratorTrade : IMetaGenerator
        {
            /// <summary>
            /// Lower bound inclusive and upper bound exclusive, as IsRelevant checks: (10, 50)
            /// accepts 10 through 49 but not 50.
            /// </summary>
            public Vector2Int populationRange;
            /// <summary>
            /// Turns between refreshes after the first one; zero or less stops all later refreshes,
            /// because HasRefresh requires frequency &gt; 0.
            /// </summary>
            public int refreshFrequency;
            // value2 - amount available per inhabitant, value3 - amount of one offer in depot capacities
            public List<Set3<EResourceType, Vector2, Vector2>> rangesBuy = new List<Set3<EResourceType, Vector2, Vector2>>();
            public List<Set3<EResourceType, Vector2, Vector2>> rangesSell = new List<Set3<EResourceType, Vector2, Vector2>>();
            // part of the available range sold at normal prices, below is cheaper, above is dearer
            public Vector2 normalBuyPricesRange;
            public Vector2 normalSellPricesRange;

            public bool IsRelevant(int population)
            {
                return population >= populationRange.x && population < populationRange.y;
            }
        }

        [System.Serializable]
        public class GeneratorTerraform : IMetaGenerator
        {
            public Vector2Int populationRange;
            // value1 - offers per inhabitant
            [SerializeField] private List<Set2<Vector2, TerraformingScenarioData.Generator>> toGenerate = new List<Set2<Vector2, TerraformingScenarioData.Generator>>();
            /// <summary>
            /// Hands out the same list instance, so callers can still change its contents.
            /// </summary>
            public List<Set2<Vector2, TerraformingScenarioData.Generator>> ToGenerateList => toGenerate;

            public bool IsRelevant(int population)
            {
                return population >= populationRange.x && population < populationRange.y;
            }
        }

        public List<GeneratorTrade> generatorsTrade = new List<GeneratorTrade>();
        public List<GeneratorTerraform> generatorsTerraform = new List<GeneratorTerraform>();

        /// <summary>
        /// Zero means no refresh has happened yet; HasRefresh and both GetGeneratedInfo methods
        /// treat it that way.
        /// </summary>
        [HideInInspector] public int refreshTurn;
        [HideInInspector] public int refreshPopulation;

        public bool HasRefresh(int displayTurn, int population)
        {
            // Before the first refresh only the starting turn qualifies, and refreshFrequency
            // plays no part.
            if (refreshTurn == 0)
            {
                return displayTurn == startingTurn;
            }
            // The frequency comes from the generator for the current population, not the one at
            // the last refresh; no matching generator gives 0, and so no refresh.
            int frequency = GetRelevantGeneratorTrade(population)?.refreshFrequency ?? 0;
            // With refreshTurn 3 and frequency 4, turns 7, 11 and 15 refresh; turn 3 does not,
            // since displayTurn must be greater than refreshTurn.
            return frequency > 0 && displayTurn > refreshTurn && (displayTurn - refreshTurn) % frequency == 0;
        }

        public void TryRefresh(int turnNumber, int population)
        {
            if (HasRefresh(turnNumber, population))
            {
                refreshTurn = turnNumber;
                refreshPopulation = population;
            }
        }

        public GeneratorTrade GetRelevantGeneratorTrade(int population)
        {
            // List.Find returns the first match or null, so where bands overlap, the earlier
            // generator wins.
            return generatorsTrade.Find(g => g.IsRelevant(population));
        }

        public GeneratorTerraform GetRelevantGeneratorTerraform(int population)
        {
            return generatorsTerraform.Find(g => g.IsRelevant(population));
        }

        public void GetGeneratedInfoTrade(out GeneratorTrade generator, out int population, out int refreshNumber)
        {
            // When the popup exists and reports trade info, its values replace the recorded
            // refresh entirely.
            if (TestingPopup.Instance != null && TestingPopup.Instance.HasGeneratedInfoTrade())
            {
                TestingPopup.Instance.GetGeneratedInfoTrade(out generator, out population, out refreshNumber);
                return;
            }
            population = refreshPopulation;
            refreshNumber = refreshTurn;
            // If no refresh has happened, the generator is null, but population and refreshNumber
            // are still returned.
            generator = refreshTurn > 0 ? GetRelevantGeneratorTrade(population) : null;
        }

        public void GetGeneratedInfoTerraform(out GeneratorTerraform generator, out int population, out int refreshNumber)
        {
            if (TestingPopup.Instance != null && TestingPopup.Instance.HasGeneratedInfoTrade())
            {
                TestingPopup.Instance.GetGeneratedInfoTerraform(out generator, out population, out refreshNumber);
                return;
            }
            population = refreshPopulation;
            refreshNumber = refreshTurn;
            // Looked up by the population recorded at the refresh, not by the current one.
            generator = refreshTurn > 0 ? GetRelevantGeneratorTerraform(population) : null;
        }
    }
}
