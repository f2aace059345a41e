/*
 * Stores migration timing pairs and rounds of weighted generators for migration events. Each
 * generator exposes its weight and a random pick from its generator assets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Terraforming events", menuName = "Scenario/Migration events")]
public class MigrationEventsInfo : ScriptableObject
{
    [SerializeField]
    private List<Set2<int, int>> migrationTurns = default;
    [SerializeField]
    private List<Round> migrationEvents = default;
    public List<Set2<int, int>> MigrationTurns => migrationTurns;
    public List<Round> MigrationInfo => migrationEvents;

    [Serializable]
    public struct Round
    {
        public int turn;
        public Generator[] generators;
    }

    [Serializable]
    public struct Generator
    {
        [SerializeField]
        [Min(0)]
        [Space]
        private float probability;
        [SerializeField]
        private MigrationGeneratorInfo[] info;
        /// <summary>
        /// Each read draws a new random entry; Random.Range with ints excludes the upper bound.
        /// </summary>
        public MigrationGeneratorInfo Info => info[UnityEngine.Random.Range(0, info.Length)];
        /// <summary>
        /// A generator with no assets has weight 0.
        /// </summary>
        public float Probability => info.Length != 0 ? probability : 0;
    }
}
