/*
 * Schedules migration waves. Generators each cover a population range and set how often waves come
 * and how large they are, while the outer object keeps the previous turn, the next turn and the
 * next size. The first generation uses startingTurn. Each later one moves the next turn into
 * previousMigrationTurn and adds the frequency of the generator whose range holds the current
 * population. HasMigration, GetNextMigrationTurn and GetNextMigration generate the first wave on
 * demand; the latter two also roll forward once the current turn reaches the scheduled one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameEvents
{
    [System.Serializable]
    public class MigrationScenarioData : EventsData
    {
        [System.Serializable]
        public class Generator : IMetaGenerator
        {
            public const int POPULATION_MULTIPLICITY = 10;

            public bool IsRelevant(int population)
            {
                // Half-open range: a population equal to populationRange.y falls outside this
                // generator.
                return population >= populationRange.x && population < populationRange.y;
            }

            public int GetNextMigrationTurn(int previousMigrationTurn)
            {
                return previousMigrationTurn + migrationFrequency;
            }
            public int GetMigrationNumber(int population)
            {
                // Interpolates the size by where population sits in the range, then passes it to
                // HelperTools.Round with POPULATION_MULTIPLICITY. For example, range (100, 200),
                // sizes (10, 50) and population 150 give t = 0.5 and 30 before rounding.
                return HelperTools.Round((int)Mathf.Lerp(generatedPopulation.x, generatedPopulation.y, (float)(population - populationRange.x) / (populationRange.y - populationRange.x)), POPULATION_MULTIPLICITY);

            }

            public int migrationFrequency;
            public Vector2Int populationRange; //New migration can spawn when population is in range
            public Vector2Int generatedPopulation; //Size of the migration
        }
        public List<MigrationScenarioData.Generator> generators = new List<Generator>();

        public int previousMigrationTurn;
        public int nextMigrationTurn;
        /// <summary>
        /// Number of inhabitants in the migration wave
        /// </summary>
        public int nextMigrationSize;

        

        void GenerateNextMigration(int population)
        {
            // Both zero means nothing was generated yet, so the first wave lands on startingTurn.
            if (previousMigrationTurn == 0 && nextMigrationTurn == 0)
            {
                nextMigrationTurn = startingTurn;
            }
            else
            {
                previousMigrationTurn = nextMigrationTurn;
                // With no generator for this population the turn becomes int.MaxValue, so no later
                // turn matches it and the size below becomes 0.
                nextMigrationTurn = GetRelevantGenerator(population)?.GetNextMigrationTurn(previousMigrationTurn) ?? int.MaxValue;   
            }
            nextMigrationSize = GetRelevantGenerator(population)?.GetMigrationNumber(population) ?? 0;
        }

        public bool HasMigration(int turnNumber, int population)
        {
            // Only creates the first wave and never advances the schedule; rolling forward happens
            // through GetNextMigrationTurn or GetNextMigration.
            if(nextMigrationTurn == 0)
            {
                GenerateNextMigration(population);
            }
            return turnNumber == nextMigrationTurn;
        }

        public int GetNextMigrationTurn(int currentTurn, int population)
        {
            //Generated migration, or passed its turnnumber
            if (nextMigrationTurn == 0 || currentTurn >= nextMigrationTurn)
            {
                GenerateNextMigration(population);
            }
            return nextMigrationTurn;
        }

        private Generator GetRelevantGenerator(int population)
        {
            foreach (Generator generator in generators)
            {
                if (generator.IsRelevant(population))
                {
                    return generator;
                }
            }
            Debug.LogWarning($"Can't find a proper population generator with population {population}");
            return null;
        }

        public Set2<int, int> GetNextMigration(int turnNumber, int population)
        {
            // Advances at most one wave per call, so if several intervals have passed, the
            // returned turn can still be at or before turnNumber.
            if (nextMigrationTurn == 0 || turnNumber >= nextMigrationTurn)
            {
                GenerateNextMigration(population);
            }
            return new Set2<int, int>(nextMigrationTurn, nextMigrationSize);
        }
    }
}
