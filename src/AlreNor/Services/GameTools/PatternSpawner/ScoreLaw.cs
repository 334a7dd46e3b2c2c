/*
 * Chooses a difficulty from a score and asks the picker for a random pattern of that difficulty.
 * The score comes from the parameters, or from DebugProbability when it is active. The first
 * ProbabilitiesDefinition whose MaxValue exceeds the score supplies weighted odds between
 * difficulties. A position parameter, if given, is passed through to the picker.
 */
using System;
using System.Collections.Generic;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    [Serializable]
    public class ScoreLaw : ISpawnLaw
    {
        [SerializeField]
        internal List<ProbabilitiesDefinition> DifficultyLevels;
        [SerializeField]
        internal DebugProbability DebugProbability;

        public IPromise<PatternController> GetRandomPattern(IPatternPicker patternPicker, Dictionary<string, object> parameters, PatternController last = null)
        {
            if (DebugProbability.IsActive == false && parameters.ContainsKey(PatternSpawnerManager.SCORE_KEY) == false)
            {
                return Promise<PatternController>.Rejected(new SystemException("No " + PatternSpawnerManager.SCORE_KEY + " founded in parameters."));
            }
            // The score must be boxed as a float; any other numeric type makes this unboxing cast
            // throw.
            float score = parameters.ContainsKey(PatternSpawnerManager.SCORE_KEY) ? (float)parameters[PatternSpawnerManager.SCORE_KEY] : 0f;
            if (DebugProbability.IsActive)
            {
                score = DebugProbability.DebugScore;
            }

            int difficulty = GetRandomDifficulty(score);

            Dictionary<string, object> args;
            args = new Dictionary<string, object>() {
                {PatternSpawnerManager.DIFFICULTY_KEY, difficulty},
            };
            if (parameters.ContainsKey(PatternSpawnerManager.POSITION_KEY))
            {
                args.Add(PatternSpawnerManager.POSITION_KEY, parameters[PatternSpawnerManager.POSITION_KEY]);
            }

            return patternPicker.GetRandomPattern(args);
        }

        internal int GetRandomDifficulty(float value)
        {
            // A single definition is used for every score, and its MaxValue is ignored.
            if (DifficultyLevels.Count == 1)
            {
                return DifficultyLevels[0].GetRandomDifficulty();
            }
            // Definitions are checked in list order and the first match wins. A score at or above
            // every MaxValue yields difficulty 0.
            foreach (ProbabilitiesDefinition prob in DifficultyLevels)
            {
                if (value < prob.MaxValue)
                {
                    return prob.GetRandomDifficulty();
                }
            }
            return 0;
        }
    }

    [Serializable]
    internal class ProbabilitiesDefinition
    {
        [SerializeField]
        internal float MaxValue;
        [SerializeField]
        internal List<ProbabiltyDefinition> Probabilities;

        internal int GetRandomDifficulty()
        {
            int weighSum = 0;
            foreach (ProbabiltyDefinition pr in Probabilities)
            {
                weighSum += pr.Weight;
            }
            // The int Range excludes its upper bound, so roll runs from 0 to weighSum. Example:
            // weights 2 and 3 give rolls 0 to 5; rolls 0 to 2 pick the first entry and 3 to 5 pick
            // the second.
            int roll = UnityEngine.Random.Range(0, weighSum + 1);
            foreach (ProbabiltyDefinition pr in Probabilities)
            {
                roll -= pr.Weight;
                if (roll <= 0)
                {
                    return pr.Difficulty;
                }
            }
            // Reached with an empty list, where weighSum and roll are both 0; the result is
            // difficulty 0.
            return 0;
        }
    }
    [Serializable]
    internal class ProbabiltyDefinition
    {
        [SerializeField]
        internal int Difficulty;
        [SerializeField]
        internal int Weight;
    }

    [Serializable]
    internal class DebugProbability
    {
        [SerializeField]
        internal bool IsActive;
        [SerializeField]
        internal float DebugScore;
    }
}
