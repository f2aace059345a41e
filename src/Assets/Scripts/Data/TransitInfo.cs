/*
 * Designer asset listing transit rounds, each tied to a turn and holding generators with
 * probabilities.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TransitInfo", menuName = "Data/TransitInfo")]

public class TransitInfo : ScriptableObject
{
    [SerializeField] List<Round> rounds;
    public List<Round> Rounds => rounds;

    [Serializable]
    public struct Generator
    {
        /// <summary>
        /// Min(0) keeps the inspector value from going negative.
        /// </summary>
        [SerializeField, Min(0), Space] float probability;
        public TransitGeneratorInfo info;

        /// <summary>
        /// A generator with no info asset reports zero probability, whatever value was set.
        /// </summary>
        public float Probability => info ? probability : 0;
    }

    [Serializable]
    public struct Round
    {
        public int turn;       
        public Generator[] generators;
    }
}
