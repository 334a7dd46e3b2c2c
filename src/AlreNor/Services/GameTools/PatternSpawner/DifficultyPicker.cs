/*
 * Picks and spawns level patterns by difficulty tag, chaining each new pattern onto the end point
 * of the one spawned before. GetRandomPattern finds the difficulty level and shuffles its pattern
 * indexes. It writes into the caller's parameters the first index whose entry heights match the
 * previous pattern's exit heights, then hands off to GetSpecificPattern. GetSpecificPattern reads
 * the difficulty and index keys, spawns that pattern at OldEnd, and stores the pattern's end point
 * in OldEnd for the next call. When DebugPattern is active, its tag and index replace whatever the
 * parameters hold.
 */
using System;
using System.Collections.Generic;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner {
    [Serializable]
    public class DifficultyPicker : IPatternPicker {
        [SerializeField]
        internal Transform OldEnd = null;
        [SerializeField]
        internal List<PatternControllerLevelList> Difficulties;
        [SerializeField]
        internal DebugPatternSelection DebugPattern;

        public IPromise<PatternController> GetRandomPattern(Dictionary<string, object> parameters,
            PatternController last = null)
    {
            // Without the debug override the difficulty key is required; with it, the debug tag
            // fills in when the key is absent.
            if (!DebugPattern.IsActive &&
                !parameters.ContainsKey(PatternSpawnerManager.DIFFICULTY_KEY)) {
                return Promise<PatternController>.Rejected(
                    new SystemException("No " + PatternSpawnerManager.DIFFICULTY_KEY + " key founded."));
            }
            var difficultyIndex = parameters.ContainsKey(PatternSpawnerManager.DIFFICULTY_KEY) ? (int) parameters[PatternSpawnerManager.DIFFICULTY_KEY] : DebugPattern.DifficultyTag;
            PatternControllerLevelList difficultyLevel = null;
            // There is no break, so with duplicate tags this picks the last matching level, while
            // GetSpecificPattern uses the first.
            foreach (var level in Difficulties) {
                if (level.Tag == difficultyIndex) {
                    difficultyLevel = level;
                }
            }
            if (difficultyLevel == null) {
                return Promise<PatternController>.Rejected(
                    new SystemException("No difficulty level founded for difficulty : " + difficultyIndex));
            }

            // With no previous pattern, the exit is treated as All.
            var lastExitPosition =
                (last == null) ? HeightPosition.All : last.exitPositions;

            var newEntryPosition = HeightPosition.None;

            var indexes = new List<int>();
            for (int i = 0; i < difficultyLevel.nbPatterns; i++) {
                indexes.Add(i);
            }
            indexes.Shuffle();
            var j = 0;
            // Tries shuffled indexes until one's entry matches the previous exit or all have been
            // tried. The index is rewritten into parameters on each pass, so if none match, the
            // last one tried is what GetSpecificPattern spawns. Example: 3 patterns shuffled to
            // 2,0,1 with only pattern 0 matching: index 2 fails, then 0 matches and the loop stops
            // with INDEX_KEY = 0.
            do {
                // Dictionary.Add throws on an existing key, so the previous index is removed
                // first.
                if (parameters.ContainsKey(PatternSpawnerManager.INDEX_KEY)) {
                    parameters.Remove(PatternSpawnerManager.INDEX_KEY);
                }

                var index = indexes[j];

                parameters.Add(PatternSpawnerManager.INDEX_KEY, index);

                var test = difficultyLevel.GetSpecificPattern(index);
                // A null list entry counts as a non-match.
                newEntryPosition = (test == null) ? HeightPosition.None : test.entryPositions;
                j++;
            } while (!newEntryPosition.matches(lastExitPosition) && j < indexes.Count);

            return GetSpecificPattern(parameters);
        }

        public IPromise<PatternController> GetSpecificPattern(Dictionary<string, object> parameters) {
            if (!DebugPattern.IsActive) {
                if (!parameters.ContainsKey(PatternSpawnerManager.DIFFICULTY_KEY)) {
                    return Promise<PatternController>.Rejected(
                        new SystemException("No " + PatternSpawnerManager.DIFFICULTY_KEY + " key founded."));
                }
                if (!parameters.ContainsKey(PatternSpawnerManager.INDEX_KEY)) {
                    return Promise<PatternController>.Rejected(
                        new SystemException("No " + PatternSpawnerManager.INDEX_KEY + " key founded."));
                }
            }
            var difficultyIndex = parameters.ContainsKey(PatternSpawnerManager.DIFFICULTY_KEY) ? (int) parameters[PatternSpawnerManager.DIFFICULTY_KEY] : DebugPattern.DifficultyTag;
            var patternIndex = parameters.ContainsKey(PatternSpawnerManager.INDEX_KEY) ? (int) parameters[PatternSpawnerManager.INDEX_KEY] : DebugPattern.PatternIndex;
            if (DebugPattern.IsActive) {
                difficultyIndex = DebugPattern.DifficultyTag;
                patternIndex = DebugPattern.PatternIndex;
            }

            PatternController pattern = null;
            foreach (var typeLevel in Difficulties) {
                if (typeLevel.Tag == difficultyIndex) {
                    var nb = 0;
                    // Makes up to 10 tries on the same index. A pattern counts only if
                    // CheckBeforeSpawn returns non-null, and that returned object is what gets
                    // spawned.
                    do {
                        pattern = typeLevel.GetSpecificPattern(patternIndex);
                        if (pattern != null) {
                            pattern = pattern.CheckBeforeSpawn();
                        }
                        nb++;
                    }
                    while (pattern == null && nb < 10);
                    if (pattern == null) {
                        return Promise<PatternController>.Rejected(
                            new SystemException("No Pattern founded for difficulty : " + difficultyIndex +
                                                " or index : " + patternIndex));
                    }
                    pattern.Spawn();
                    pattern.transform.position = (OldEnd != null) ? OldEnd.position : Vector3.zero;
                    // OldEnd is reassigned after positioning, so the next pattern chains from this
                    // one's end point.
                    OldEnd = pattern.GetEndPoint();
                    return Promise<PatternController>.Resolved(pattern);
                }
            }
            return Promise<PatternController>.Rejected(
                new SystemException("No difficulty level founded for difficulty : " + difficultyIndex));
        }
    }
}
