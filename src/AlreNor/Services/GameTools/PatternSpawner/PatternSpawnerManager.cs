/*
 * Spawns pattern pieces by pairing a picker, which chooses a prefab from parameters, with a law,
 * which turns game values such as score or level into those parameters. SpawnPattern selects both
 * from serialized enums, rejects when either is missing, and records each resolved pattern in
 * spawnedPatterns. SpawnLevel chains SpawnPattern calls, one after another, over every pattern
 * slot of a level. Reset despawns everything and clears the picker's old end transform.
 */
using System.Collections.Generic;
using RSG;
using UnityEngine;
using AlreNor.Tools.Extensions;
using System;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    public class PatternSpawnerManager : MonoBehaviour
    {
        [SerializeField]
        internal PICKER_TYPE selectionType;

        #region Pickers
        [SerializeField]
        internal DifficultyPicker DifficultyPicker;
        #endregion

        [SerializeField]
        internal LAW_TYPE selectedLaw;

        #region Laws
        [SerializeField]
        internal ScoreLaw firstLaw;
        [SerializeField]
        internal StageLaw secondLaw;
        #endregion

        /// <summary>
        /// Order matters: the newest entry is passed to the law as the previous pattern.
        /// </summary>
        private List<PatternController> spawnedPatterns = new List<PatternController>();
        #region Class Keys
        /// <summary>
        /// Dictionary keys shared by the manager, the laws and the picker for spawn parameters.
        /// </summary>
        public static string DIFFICULTY_KEY = "difficulty";
        public static string POSITION_KEY = "position";
        public static string SCORE_KEY = "score";
        public static string INDEX_KEY = "index";
        public static string LEVEL_KEY = "level";
        public static string PATTERN_KEY = "pattern";
        #endregion

        public List<PatternController> SpawnedPatterns
        {
            get
            {
                return spawnedPatterns;
            }
        }

        public IPromise<PatternController> SpawnPattern(Dictionary<string, object> parameters)
        {
            IPatternPicker currentPicker = null;
            ISpawnLaw currentLaw = null;

            // Only the DIFFICULTY case assigns a picker; any other value leads to the rejection
            // below.
            switch (selectionType)
            {
                case PICKER_TYPE.DIFFICULTY:
                    currentPicker = DifficultyPicker;
                    break;
            }

            if (currentPicker == null)
            {
                return Promise<PatternController>.Rejected(new SystemException("No picker was founded for " + selectionType));
            }

            switch (selectedLaw)
            {
                case LAW_TYPE.RANDOM_PROBA:
                    currentLaw = firstLaw;
                    break;
                case LAW_TYPE.LEVEL:
                    currentLaw = secondLaw;
                    break;
            }

            if (currentLaw == null)
            {
                return Promise<PatternController>.Rejected(new SystemException("No law was founded for " + selectedLaw));
            }
            // The newest spawned pattern goes to the law; StageLaw forwards it to the picker for
            // random selections.
            return currentLaw.GetRandomPattern(currentPicker, parameters, spawnedPatterns.Last())
             .Then(pattern =>
             {
                 // Uses the same lock that Reset holds while despawning and clearing.
                 lock (spawnedPatterns)
                 {
                     spawnedPatterns.Add(pattern);
                 }
                 return pattern;
             });
        }

        // This function does not free positions !
        public IPromise<bool> SpawnLevel(int level, Vector2 position = default(Vector2))
        {
            // Clamps to the last defined level, e.g. level 7 with 5 definitions uses index 4. The
            // unclamped level number is still sent in the parameters.
            int levelIndex = Mathf.Min(secondLaw.LevelDefinitions.Count - 1, level);
            int nbPatterns = secondLaw.GetLengthOfLevel(levelIndex);
            int patternIndex = 0;
            Promise<bool> prm = new Promise<bool>();
            Action tmpAction = null;
            // Recursive step: each spawn starts only after the previous one has resolved on the
            // main thread, so patterns spawn in index order. Any failure rejects the whole level.
            tmpAction = () =>
            {
                // With nbPatterns 3, indexes 0, 1 and 2 are spawned, and the fourth call resolves
                // true.
                if (patternIndex >= nbPatterns)
                {
                    prm.Resolve(true);
                    return;
                }
                Dictionary<string, object> patternParameters = new Dictionary<string, object>()
                {
                    { LEVEL_KEY, level },
                    { PATTERN_KEY, patternIndex }
                };
                SpawnPattern(patternParameters).ThenInMainThread(p =>
                {
                    patternIndex++;
                    tmpAction();
                }).Catch((Exception err) =>
                {
                    prm.Reject(err);
                });
            };
            tmpAction();
            return prm;
        }

        public int GetLengthOfStage(int level)
        {
            if (selectedLaw == LAW_TYPE.LEVEL)
            {
                return secondLaw.GetLengthOfLevel(level);
            }
            // Only the LEVEL law knows stage lengths; any other law throws.
            throw new SystemException("No.");
        }

        public Vector3 GetOldEndPosition()
        {
            return DifficultyPicker.OldEnd.position;
        }

        public void SetOldEndPosition(Transform initSpawnTransf)
        {
            DifficultyPicker.OldEnd = initSpawnTransf;
        }

        public void Reset()
        {
            lock (spawnedPatterns)
            {
                foreach (PatternController pc in spawnedPatterns)
                {
                    pc.Despawn();
                }
                spawnedPatterns.Clear();
            }
            // Clearing the old end means it must be set again through SetOldEndPosition before the
            // next chain starts.
            SetOldEndPosition(null);
        }
    }

    [Serializable]
    internal class PatternTransformDefinition
    {
        [SerializeField]
        internal int difficulty = 0;
        [SerializeField]
        internal List<PatternController> patterns;
    }
}
