/*
 * Inspector settings that, when IsActive is set, make DifficultyPicker spawn this difficulty tag
 * and pattern index.
 */
using System;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner {
    [Serializable]
    internal class DebugPatternSelection {
        [SerializeField]
        internal bool IsActive;
        [SerializeField]
        internal int DifficultyTag;
        [SerializeField]
        internal int PatternIndex;
    }
}
