/*
 * Supplies the patterns for terraform events. A serializable scenario holds a pool of generators,
 * and each generator describes which patterns it may produce and when.
 * GenerateTerraformingSequence takes a string seed, lays out the turns that carry terraforms up to
 * expectedTurnsNum, and gives fixed-count generators their own turns from that list.
 * GetRandomTerraformPatterns later reads the current turn and population to choose between a
 * generator firing on its own and a weighted draw from the pool. Generators keep state between
 * calls: GeneratePatterns raises alreadyGenerated and the sequence step fills turnsToGenerate, so
 * the sequence must be built before turn-bound generators can fire.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameEvents
{
    [System.Serializable]
    public class TerraformingScenarioData : EventsData
    {
        [System.Serializable]
        public class Generator : IMetaGenerator
        {
            /// <summary>
            /// Builds three random patterns through GenerateOne and hands them to the controller,
            /// skipping the DataManager catalogue and leaving alreadyGenerated unchanged.
            /// </summary>
            void TestGeneration(TerraformingControllerUI terraformController)
            {
                List<TerraformPattern> patternsToGenerate = new List<TerraformPattern>();
                for (int i = 0; i < 3; i++)
                {
                    patternsToGenerate.Add(GenerateOne());
                }
                terraformController.IncomingTerraform(patternsToGenerate.ToArray());
            }

            /// <summary>
            /// Number of copies of this generator put into the draw pool, so weight 3 is three
            /// times as likely as weight 1 and weight 0 never enters the pool.
            /// </summary>
            public int weight = 1;

            //If true - generations are tied to the population growth
            public bool scaleWithPopulation = false;
            /// <summary>
            /// When true the generator joins the weighted pool on relevant turns; when false it
            /// fires alone, either at population thresholds or on its turnsToGenerate turns.
            /// </summary>
            public bool isUnlimitedGenerations = true;
            /// <summary>
            /// Used as the divisor in GenerationChance and to split the turn list into slices in
            /// GenerateTerraformingSequence.
            /// </summary>
            public int totalGenerations;
            /// <summary>
            /// With startingPopulation 10 and populationPeriod 40 the thresholds are 10, 50, 90 and
            /// so on, one step per generation already made.
            /// </summary>
            public int startingPopulation = 10;
            public int populationPeriod = 40;
            /// <summary>
            /// Percent chance at the first generation (x), moving toward y as alreadyGenerated
            /// approaches totalGenerations.
            /// </summary>
            public Vector2Int generationChance = new Vector2Int(100, 50);
            //Turns on which this generator will generate a terraform
            [Header("SHOULD BE EMPTY OR ZERO")]
            public List<int> turnsToGenerate = new List<int>();
            //Predefined turns used in generation, so the pack can be organized with these turns as a guidelines
            public int[] predefinedTurnsForGenerations = null;

            /// <summary>
            /// Counts each GeneratePatterns call that succeeds, whatever the number of patterns it
            /// produced; the chance, the thresholds and IsRelevant all read it.
            /// </summary>
            public int alreadyGenerated;

            public int GenerationChance
            {
                get
                {
                    // Example: x 100, y 50, with 2 of 4 generations made, t = 0.5 gives 75;
                    // Mathf.Lerp clamps t to 0..1 and the cast truncates.
                    return (int)Mathf.Lerp(generationChance.x, generationChance.y, (float)alreadyGenerated / totalGenerations);
                }
            }
            public int MinGenerationPopulation
            {
                get
                {
                    // Population needed before the current generation may happen, e.g. 40 * 1 + 10
                    // = 50 after one generation.
                    return populationPeriod * alreadyGenerated + startingPopulation;
                    
                }
            }
            public int NextGenerationPopulation
            {
                get
                {
                    // One period beyond the minimum (90 in the same example); reaching it forces a
                    // generation in GetRandomTerraformPatterns without a chance roll.
                    return populationPeriod * (1 + alreadyGenerated) + startingPopulation;
                }
            }

            /// <summary>
            /// Inclusive population range, checked only for unlimited generators whose duration is
            /// not unlimited.
            /// </summary>
            public bool isUnlimitedDuration = true;
            public Vector2Int populationLimit = new Vector2Int(0, int.MaxValue);

            [Header("Main type")]
            public ETerraformType terraformType;
            /// <summary>
            /// Inclusive range compared with TerraformPatternInfo.size in IsFitting and passed as
            /// is to TerraformPattern.Generate.
            /// </summary>
            [Header("Pattern generation")]
            public Vector2Int patternSize = new Vector2Int(4, 9);
            /// <summary>
            /// Inclusive; the draws add 1 to y because Random.Range with ints excludes its upper
            /// bound.
            /// </summary>
            public Vector2Int mainTypeNum = new Vector2Int(1, 1);
            /// <summary>
            /// secondaryTypesChance and conditionsChance are percentages tested against
            /// Random.Range(0, 100), so 30 passes for rolls 0..29.
            /// </summary>
            [Header("Secondary types")]
            public int secondaryTypesChance;
            public ETerraformType[] secondaryTypes;
            public Vector2Int secondaryTypesNum = new Vector2Int(0, 0);
            public bool disableIfHasSecondaryTypes = true;
            [Header("Conditions")]
            public int conditionsChance;
            public Vector2Int conditionsNum = new Vector2Int(0, 0);
            public Vector2Int uniqueConditions = new Vector2Int(0, 0);
            /// <summary>
            /// Compares only the upper bounds: the largest pattern must hold the largest main-type
            /// count.
            /// </summary>
            private bool ValidatePatternSize()
            {
                return patternSize.y >= mainTypeNum.y;
            }

            public TerraformPattern GenerateOne()
            {
                // Drawn first because a count of zero turns off conditions even when the
                // conditions chance passes.
                int conditions = Random.Range(uniqueConditions.x, uniqueConditions.y + 1);
                // Example: secondaryTypesChance 30 and secondaryTypesNum (1, 2) give one or two
                // secondary types 30% of the time and none otherwise.
                return TerraformPattern.Generate(patternSize, Random.Range(mainTypeNum.x, mainTypeNum.y + 1), terraformType, secondaryTypes, Random.Range(0, 100) < secondaryTypesChance ? Random.Range(secondaryTypesNum.x, secondaryTypesNum.y + 1) : 0, disableIfHasSecondaryTypes, Random.Range(0, 100) < conditionsChance && conditions > 0 ? Random.Range(conditionsNum.x, conditionsNum.y + 1) : 0, conditions);
            }

            /// <summary>
            /// Returns true with numberOfPatterns patterns, or false when the catalogue runs out;
            /// alreadyGenerated rises by one per successful call, not per pattern.
            /// </summary>
            public bool GeneratePatterns(int numberOfPatterns, out List<TerraformPattern> generatedPatterns, List<TerraformPattern> patternsToIgnore2 = null)
            {
                if(Config.GENERATE_RANDOM_TEERRAFORMS)
                {
                    generatedPatterns = new List<TerraformPattern>();
                    // Drawn once and shared by every pattern in this call, whereas GenerateOne
                    // draws it for each pattern.
                    int conditions = Random.Range(uniqueConditions.x, uniqueConditions.y + 1);
                    for (int i = 0; i < numberOfPatterns; i++)
                    {
                        generatedPatterns.Add(TerraformPattern.Generate(
                        patternSize, Random.Range(mainTypeNum.x, mainTypeNum.y + 1), terraformType,
                        secondaryTypes, Random.Range(0, 100) < secondaryTypesChance ? Random.Range(secondaryTypesNum.x, secondaryTypesNum.y + 1) : 0, disableIfHasSecondaryTypes,
                        Random.Range(0, 100) < conditionsChance && conditions > 0 ? Random.Range(conditionsNum.x, conditionsNum.y + 1) : 0, conditions));
                    }
                    alreadyGenerated++;
                    return true;
                }

                // Copies the ignore list, so adding picks does not change the caller's list, which
                // GetRandomTerraformPatterns fills with its own results.
                List<TerraformPattern> patternsToSkip = patternsToIgnore2 == null ? new List<TerraformPattern>() : new List<TerraformPattern>(patternsToIgnore2);
                generatedPatterns = new List<TerraformPattern>();
                for (int i = 0; i < numberOfPatterns; i++)
                {
                    // Queried again for each pattern with earlier picks excluded, so one call
                    // never returns the same pattern twice.
                    List<TerraformPatternInfo> possibleGeneratedPatterns = DataManager.Instance.GetTerraformingPatterns(this, patternsToSkip);
                    if (possibleGeneratedPatterns.Count == 0)
                    {
                        Debug.LogError($"Can't find any patterns of {terraformType} to pick from.");
                        // On failure generatedPatterns keeps the patterns picked so far and
                        // alreadyGenerated stays unchanged.
                        return false;
                    }
                    TerraformPatternInfo pattern = possibleGeneratedPatterns[Random.Range(0, possibleGeneratedPatterns.Count)];
                    patternsToSkip.Add(pattern.pattern);
                    generatedPatterns.Add(pattern.pattern);
                }
                alreadyGenerated++;
                return true;
            }

            /// <summary>
            /// A secondary type or unique conditions are accepted only if this generator allows
            /// them (chance above zero, type listed, count within uniqueConditions); patterns
            /// without them always pass those two checks.
            /// </summary>
            public bool IsFitting(TerraformPatternInfo info)
            {
                return info.mainType == terraformType
                    && info.size >= patternSize.x && info.size <= patternSize.y
                    && info.mainTypeNum >= mainTypeNum.x && info.mainTypeNum <= mainTypeNum.y
                    && (info.secondaryType == ETerraformType.None || (secondaryTypesChance > 0 && System.Array.IndexOf(secondaryTypes, info.secondaryType) >= 0))
                    && (info.uniqueConditionsNum == 0 || (conditionsChance > 0 && info.uniqueConditionsNum >= uniqueConditions.x && info.uniqueConditionsNum <= uniqueConditions.y));
            }

            public bool IsRelevant(int population)
            {
                throw new System.NotSupportedException();
            }

            /// <summary>
            /// Unlimited generators are relevant always or within populationLimit; a
            /// population-scaled generator stays relevant until it reaches totalGenerations; a
            /// turn-bound one only on turns listed in turnsToGenerate.
            /// </summary>
            public bool IsRelevant(int turnNumber, int population)
            {
                if(isUnlimitedGenerations)
                {
                    if(isUnlimitedDuration)
                    {
                        return true;
                    }
                    else
                    {
                        return population >= populationLimit.x && population <= populationLimit.y;
                    }
                }
                else
                {
                    if(scaleWithPopulation)
                    {
                        return alreadyGenerated < totalGenerations;
                    }
                    else
                    {
                        return turnsToGenerate.Contains(turnNumber);
                    }
                    
                }
            }

        }
        
        //Generators are a pool from which terraforms are generated
        public List<TerraformingScenarioData.Generator> generators = new List<Generator>();
        //Terraform count that has to be generated by the end of this seqence, or the sequence will be disabled
        public int expectedTurnsNum = 60;
        //If a generator was used - it will be removed from the pool for N next times. 1 = there will be no patterns with the same types generated twice in a row, 5 = at least 4 other types will be generated
        public int weightNumRemoveAfterGeneratorWasUsed;
        //How often can pairs (3 pattern packs - they're generated at once) be generated, x - early on, y - at the end of the terraform sequence
        public Vector2 terraformsFrequency = new Vector2(2.5f, 2f);
        //Generated sequence
        [HideInInspector] public List<int> terraformingTurns=new List<int>();


        /// <summary>
        /// Runs the same selection as play, using the current PlayData turn and population.
        /// </summary>
        void TestGeneration(TerraformingControllerUI terraformController, GameManager gm)
        {
            List<TerraformPattern> patterns = GetRandomTerraformPatterns(gm.PlayData);
            terraformController.IncomingTerraform(patterns.ToArray());
        }



        /// <summary>
        /// Fills terraformingTurns and the turnsToGenerate lists of fixed, turn-bound generators.
        /// </summary>
        public void GenerateTerraformingSequence(string seed)
        {
            //Save old random state
            Random.State oldState = Random.state;
            // The seed makes the layout repeat for the same string; the earlier Random state is
            // restored at the end, so other random draws are not shifted.
            Random.InitState(seed.GetStableHashCode());

            terraformingTurns = new List<int>();

            //Generate the turns with terraform patterns
            float currentTerraformingTurn = startingTurn;
            // Example: start 1, expected 60, frequency (2.5, 2): turn 1, then 1 + 2.49 = 3.49
            // stored as 3, then 5.96 stored as 5; steps shrink toward 2 near the end, and the
            // float accumulator keeps the fractions.
            while(currentTerraformingTurn < expectedTurnsNum)
            {
                terraformingTurns.Add((int)currentTerraformingTurn);
                currentTerraformingTurn += Mathf.Lerp(terraformsFrequency.x, terraformsFrequency.y, currentTerraformingTurn / expectedTurnsNum);
            }
            //This insures that a turn with generations occurs on the last turn of the event sequence.
            terraformingTurns.Add(expectedTurnsNum);
            // A working copy: turns claimed by one generator are taken out for the generators
            // after it, while terraformingTurns keeps them all.
            List<int> possibleTerraformLocations = new List<int>(terraformingTurns);
            
            foreach(var generator in generators)
            {
                if(!generator.isUnlimitedGenerations)
                {
                    if (!generator.scaleWithPopulation)
                    {
                        
                        for (int i = 0; i < generator.totalGenerations; i++)
                        {
                            // Splits the remaining turns into totalGenerations equal slices of
                            // indices, e.g. 25 turns and 4 generations give slices of 6, with
                            // slice 1 covering indices 6..11 and integer division leaving the last
                            // 1 index out.
                            Vector2Int fraction = new Vector2Int(i * (possibleTerraformLocations.Count / generator.totalGenerations), (i + 1) * (possibleTerraformLocations.Count / generator.totalGenerations) - 1);

                            int turnNumber = -1;
                            if(generator.predefinedTurnsForGenerations != null)
                            {
                                foreach(int turn in generator.predefinedTurnsForGenerations)
                                {
                                    // A predefined turn must lie within the slice's turn range and
                                    // still be free; the first one found wins, and any later match
                                    // in the same slice is logged.
                                    if (turn >= possibleTerraformLocations[fraction.x] && turn <= possibleTerraformLocations[fraction.y])
                                    {
                                        if(turnNumber == -1 && possibleTerraformLocations.Contains(turn))
                                        {
                                            turnNumber = turn;
                                        }
                                        else
                                        {
                                            Debug.LogWarning($"Can't put a predefined turn: {turn}");
                                        }
                                    }
                                }
                            }
                            if(turnNumber == -1)
                            {
                                // Picks an index from fraction.x to fraction.y - 1, since the int
                                // overload of Random.Range excludes its upper bound.
                                turnNumber = possibleTerraformLocations[Random.Range(fraction.x, fraction.y)];   
                            }

                            Debug.Log($"Generated terraform {generator.terraformType} on turn {turnNumber}");
                            generator.turnsToGenerate.Add(turnNumber);
                        }
                        // Claimed turns are removed only after all slices of this generator, so
                        // they limit the later generators, not this one.
                        foreach(int turn in generator.turnsToGenerate)
                        {
                            possibleTerraformLocations.Remove(turn);
                        }
                    }
                }
            }


            Random.state = oldState;
        }

        //returns all terraforms at that round
        public List<TerraformPattern> GetRandomTerraformPatterns(PlayData playData)
        {
            // Weighted pool of unlimited generators; a fixed generator that fires returns its
            // patterns at once, ahead of the pool and of the generators after it.
            List<Generator> possibleGenerators = new List<Generator>();
            foreach (TerraformingScenarioData.Generator generator in generators)
            {
                //If generator is relevant at this points in time and population
                if (generator.IsRelevant(playData.header.turnNumber, playData.header.population))
                {
                    if (generator.isUnlimitedGenerations)
                    {
                        for (int i = 0; i < generator.weight; i++)
                        {
                            possibleGenerators.Add(generator);
                        }
                    }
                    else
                    {
                        if (generator.scaleWithPopulation)
                        {
                            // Below the minimum nothing happens; at or above the next threshold a
                            // generation is forced; in between it depends on the chance roll.
                            if (playData.RealPopulation >= generator.MinGenerationPopulation)
                            {
                                //Terraform because the next population threshold has been hit
                                if (playData.RealPopulation >= generator.NextGenerationPopulation)
                                {
                                    Debug.Log($"GENERATE because next population is hit:  {generator.mainTypeNum}");
                                    List<TerraformPattern> generatedPatterns;
                                    // Three patterns from one generator; the success flag is not
                                    // checked, so a failed call returns what was collected.
                                    generator.GeneratePatterns(3, out generatedPatterns);
                                    return generatedPatterns;
                                }
                                else
                                {
                                    //The terraform chance was hit
                                    if (Random.Range(0, 100) < generator.GenerationChance)
                                    {
                                        Debug.Log($"GENERATE with chance {generator.GenerationChance} = {generator.mainTypeNum}");
                                        List<TerraformPattern> generatedPatterns;
                                        generator.GeneratePatterns(3, out generatedPatterns);
                                        return generatedPatterns;
                                    }
                                    else
                                    {
                                        Debug.Log($"FAILED to generate with chance {generator.GenerationChance} = {generator.mainTypeNum}");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Reached only on a turn in turnsToGenerate, because IsRelevant checks
                            // that list for these generators.
                            Debug.Log($"GENERATE with time scale {generator.mainTypeNum}");
                            //just scaling with time duration continues
                            List<TerraformPattern> generatedPatterns;
                            generator.GeneratePatterns(3, out generatedPatterns);
                            return generatedPatterns;
                        }
                    }
                }
               
            }

            //Pick generators randomly until all patterns have been generated.
            List<TerraformPattern> patterns = new List<TerraformPattern>();
            const int PATTERNS_GENERATED_AT_ONCE = 3;
            // Draws up to three patterns, one generator per draw, ending early when the pool is
            // empty.
            for (int countGeneratedPatterns = 0; countGeneratedPatterns < PATTERNS_GENERATED_AT_ONCE; ++countGeneratedPatterns)
            {
                if(possibleGenerators.Count == 0)
                {
                    break;
                }
                TerraformingScenarioData.Generator generator = possibleGenerators[Random.Range(0, possibleGenerators.Count)];

                List<TerraformPattern> generatedPatterns;
                // Already chosen patterns are passed as the ignore list; a generator with nothing
                // left to offer loses one weighted copy and another is drawn.
                while (!generator.GeneratePatterns(1, out generatedPatterns, patterns))
                {
                    possibleGenerators.Remove(generator);
                    
                    if (possibleGenerators.Count == 0)
                    {
                        Debug.LogError($"Not enough valid generators.");
                        break;
                    }
                    generator = possibleGenerators[Random.Range(0, possibleGenerators.Count)];
                }
                patterns.AddRange(generatedPatterns);


                //Don't allow it to spawn during next X generations
                for (int i = 0; i < playData.scenarioData.terraformingScenario.weightNumRemoveAfterGeneratorWasUsed; ++i)
                {
                    // Each Remove drops one weighted copy: with weight 3 and a setting of 2, one
                    // copy stays. The pool is rebuilt on every call, so the exclusion covers only
                    // the remaining draws of this call. The setting is read from playData's
                    // scenario.
                    if(!possibleGenerators.Contains(generator))
                    {
                        break;
                    }
                    possibleGenerators.Remove(generator);
                }

            }
            return patterns;
        }


        /// <summary>
        /// Example: startingFromTurn 10 and turns 5 check turns 10 to 14 and list those with
        /// terraforms.
        /// </summary>
        public List<int> GetNextTerraformsNumber(int startingFromTurn, int turns)
        {
            List<int> result = new List<int>();
            for (int i = startingFromTurn; i < startingFromTurn + turns; i++)
            {
                if (HasTerraform(i))
                {
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Past expectedTurnsNum the float remainder of the turns elapsed over
        /// terraformsFrequency.y is truncated, e.g. frequency 2 and expected 60 give turns 62 and
        /// 64; remainders below 1 also count as zero.
        /// </summary>
        public bool HasTerraform(int turnNumber)
        {
            //Specific preset turns
            if(turnNumber <= expectedTurnsNum)
            {
                return terraformingTurns.Contains(turnNumber);
            }
            //Endless turn mode
            return (int)((turnNumber - expectedTurnsNum) % terraformsFrequency.y) == 0;
        }
    }
}
