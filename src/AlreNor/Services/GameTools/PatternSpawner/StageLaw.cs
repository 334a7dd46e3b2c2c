/*
 * Turns a level number and a pattern slot into picker parameters, using serialized level
 * definitions. Each LevelDefinition covers an inclusive stage range and lists one PatternSelection
 * per slot. A selection with a fixed difficulty and index goes to GetSpecificPattern. A selection
 * asking for a random index or a fully random difficulty goes to GetRandomPattern along with the
 * previous pattern. When DebugLevel is active, it forces one level index everywhere.
 */
using System;
using System.Collections.Generic;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    [Serializable]
    public class StageLaw : ISpawnLaw
    {
        [SerializeField]
        internal List<LevelDefinition> LevelDefinitions;
        [SerializeField]
        internal DebugLevel DebugLevel;

        public IPromise<PatternController> GetRandomPattern(IPatternPicker patternPicker, Dictionary<string, object> parameters, PatternController last = null)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }
            // Outside debug mode both keys are required. In debug mode, missing keys default to
            // the debug level and slot 0.
            if (DebugLevel.IsActive == false)
            {
                if (parameters.ContainsKey(PatternSpawnerManager.LEVEL_KEY) == false)
                {
                    return Promise<PatternController>.Rejected(new Exception("No parameter level found."));
                }
                if (parameters.ContainsKey(PatternSpawnerManager.PATTERN_KEY) == false)
                {
                    return Promise<PatternController>.Rejected(new Exception("No parameter pattern found."));
                }

            }
            // Values must be boxed ints, as SpawnLevel supplies them.
            int level = parameters.ContainsKey(PatternSpawnerManager.LEVEL_KEY) ? (int)parameters[PatternSpawnerManager.LEVEL_KEY] : DebugLevel.LevelIndex;
            int patternIndex = parameters.ContainsKey(PatternSpawnerManager.PATTERN_KEY) ? (int)parameters[PatternSpawnerManager.PATTERN_KEY] : 0;

            if (DebugLevel.IsActive)
            {
                level = DebugLevel.LevelIndex;
            }
            // Clamps the level to the definition count minus one, e.g. 9 with 4 definitions
            // becomes 3. The result is matched against stage ranges, not used as a list index.
            if (level >= LevelDefinitions.Count)
            {
                level = LevelDefinitions.Count - 1;
            }
            List<PatternSelection> levelPatterns = GetCurrentLevelDefinition(level).Patterns;
            // Slots past the end reuse the last selection, e.g. slot 5 in a list of 3 uses slot 2.
            if (patternIndex >= levelPatterns.Count)
            {
                patternIndex = levelPatterns.Count - 1;
            }
            PatternSelection selection = levelPatterns[patternIndex];
            Dictionary<string, object> spawnParameters = new Dictionary<string, object>()
            {
                {PatternSpawnerManager.DIFFICULTY_KEY, selection.Difficulty},
                {PatternSpawnerManager.INDEX_KEY, selection.Index}
            };
            if (selection.IsFullyRandom)
            {
                // Picks a random difficulty from 3 up to LevelDefinitions.Count minus one, because
                // the int Range excludes its upper bound.
                spawnParameters[PatternSpawnerManager.DIFFICULTY_KEY] = UnityEngine.Random.Range(3, LevelDefinitions.Count);
            }
            // A fully random selection takes the random branch, so its index is random as well.
            return selection.IsRandomIndex || selection.IsFullyRandom ? patternPicker.GetRandomPattern(spawnParameters, last) : patternPicker.GetSpecificPattern(spawnParameters);
        }

        public int GetLengthOfLevel(int level)
        {
            if (DebugLevel.IsActive)
            {
                level = DebugLevel.LevelIndex;
            }
            // Clamped to the range 0 to Count minus one before the stage-range lookup.
            level = level < 0 ? 0 : (level >= LevelDefinitions.Count ? LevelDefinitions.Count - 1 : level);
            return GetCurrentLevelDefinition(level).Patterns.Count;
        }

        /// <summary>
        /// Returns the first definition whose inclusive range holds the index. If none does, it
        /// returns the one with the highest ToStage, or null when the list is empty.
        /// </summary>
        internal LevelDefinition GetCurrentLevelDefinition(int levelIndex)
        {
            LevelDefinition maxLevel = null;
            if (DebugLevel.IsActive)
            {
                levelIndex = DebugLevel.LevelIndex;
            }
            if (levelIndex < 0)
            {
                levelIndex = 0;
            }
            foreach (LevelDefinition def in LevelDefinitions)
            {
                if (def.IsInRange(levelIndex))
                {
                    return def;
                }
                else if (maxLevel == null || maxLevel < def)
                {
                    maxLevel = def;
                }
            }
            return maxLevel;
        }
    }

    [Serializable]
    internal class LevelDefinition
    {
        [Tooltip("Inclusive number")]
        [SerializeField]
        internal int FromStage;
        [Tooltip("Inclusive number")]
        [SerializeField]
        internal int ToStage;
        [SerializeField]
        internal List<PatternSelection> Patterns;

        /// <summary>
        /// Both ends are inclusive: FromStage 2 and ToStage 4 accept 2, 3 and 4.
        /// </summary>
        internal bool IsInRange(int StageIndex)
        {
            return FromStage <= StageIndex && StageIndex <= ToStage;
        }

        /// <summary>
        /// Compares only ToStage; GetCurrentLevelDefinition uses the less-than operator to find its
        /// fallback definition.
        /// </summary>
        public static bool operator >(LevelDefinition a, LevelDefinition b)
        {
            return a.ToStage > b.ToStage;
        }
        public static bool operator <(LevelDefinition a, LevelDefinition b)
        {
            return a.ToStage < b.ToStage;
        }
    }

    [Serializable]
    internal class PatternSelection
    {
        [SerializeField]
        internal bool IsFullyRandom;
        [SerializeField]
        internal int Difficulty;
        [SerializeField]
        internal bool IsRandomIndex;
        [SerializeField]
        internal int Index;
    }

    [Serializable]
    internal class DebugLevel
    {
        [SerializeField]
        internal bool IsActive;
        [SerializeField]
        internal int LevelIndex;
    }
}
