/*
 * Holds the patterns for one difficulty tag and hands them out by index or at random, returning
 * null for an empty list or an out-of-range index.
 */
using System;
using System.Collections.Generic;
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner {

    [Serializable]
    internal class PatternControllerLevelList {

        [SerializeField]
        internal int Tag;

        [SerializeField]
        internal List<PatternController> Patterns;

        public int nbPatterns {
            get { return Patterns.Count; }
        }

        internal PatternController GetRandomPattern() {
            return (Patterns.Count == 0) ? null : Patterns.RandomElement();
        }

        internal PatternController GetSpecificPattern(int index) {
            // With 3 patterns, index 3 gives 2 < 3 and returns null, as does -1.
            if (Patterns.Count - 1 < index || index < 0) {
                return null;
            }
            return Patterns[index];
        }

        internal int GetRandomIndex() {
            return UnityEngine.Random.Range(0, Patterns.Count);
        }
    }
}
