/*
 * Turns gameplay moments into named analytics events and passes them to AnalyticsCenter.SendEvent,
 * keeping some state between calls. StartGame records the start time that EndGame subtracts to get
 * play time, and OpenMenu records a time per menu that CloseMenu reads. EndGame keeps stage
 * progress counters: the last cleared stage, the attempts since then, and the retries per stage.
 * These are loaded from DataCache on first use and written back after every stage game. Many keys
 * carry a value after a colon, such as "stage score:3", and some providers split on that colon.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public static class GameEvents
    {
        /// <summary>
        /// Unscaled time in seconds at the last StartGame; EndGame subtracts it, so a play time is
        /// only meaningful when EndGame follows a StartGame.
        /// </summary>
        private static float gameStarted;
        private static float adsStarted;
        private static float adsDelta;
        /// <summary>
        /// Open time per menu name, overwritten each time the menu is reopened; CloseMenu looks the
        /// name up here.
        /// </summary>
        private static Dictionary<string, float> startMenuTime = new Dictionary<string, float>();

        /// <summary>
        /// Highest stage completed so far, with -1 meaning none, so any stage of 0 or more counts
        /// as new progress.
        /// </summary>
        private static int lastStageCleared = -1;
        /// <summary>
        /// One counter shared by all stages: attempts on stages above lastStageCleared, reset to
        /// zero when such a stage is completed.
        /// </summary>
        private static int numberOfAttempt;
        /// <summary>
        /// Replay counts per already-cleared stage; stays null until Init fills it, and Init uses
        /// that null to know it has not run yet.
        /// </summary>
        private static Dictionary<int, int> numberOfRetry;

        private static string EVENTS_CACHEKEY = "EVENTS_CACHEKEY";

        private static string START_GAME = "START_GAME";
        private static string END_GAME = "END_GAME";
        private static string EARNED_RESOURCES = "EARNED_RESOURCES";
        private static string SPENT_RESOURCES = "SPENT_RESOURCES";

        public static void StartGame(GAME_TYPE gameType, int stage = -1, string skinName = null)
        {
            // unscaledTime ignores Time.timeScale, so time spent paused through timeScale still
            // counts toward play time.
            gameStarted = UnityEngine.Time.unscaledTime;
            if (skinName != null)
            {
                AnalyticsCenter.SendEvent(string.Format("play skin:{0}", skinName));
            }

            if (gameType == GAME_TYPE.STAGE)
            {
                AnalyticsCenter.SendEvent(CommonEventName.StartGame, new Dictionary<string, object>()
                {
                    { "progression01", stage }
                });
            }
        }

        public static void EndGame(GAME_TYPE gameType, COMPLETION_STATUS status, float score, bool isBestScore, string deathItem, int stage = -1, int completion = 1)
        {
            // Loads the persisted counters before numberOfRetry is read below; after the first
            // call it returns at once.
            Init();
            var gameTime = UnityEngine.Time.unscaledTime - gameStarted;

            Dictionary<string, object> scoreParam = new Dictionary<string, object> {
                { "value", score }
            };
            if (gameType == GAME_TYPE.STAGE)
            {
                AnalyticsCenter.SendEvent(CommonEventName.EndGame, new Dictionary<string, object>()
                {
                    { "progression01", stage },
                    { "status", status == COMPLETION_STATUS.FAIL ? "fail" : "success"},
                    { "score", completion}
                });
                AnalyticsCenter.SendEvent(string.Format("stage score:{0}", stage), scoreParam);
                if (isBestScore)
                {
                    AnalyticsCenter.SendEvent(string.Format("stage bestscore:{0}", stage), scoreParam);
                }
                // New-progress branch. Example: lastStageCleared 2, failing stage 3 sends attempt
                // 1; completing it next time sends attempt 2 and "stage reached:3", sets
                // lastStageCleared to 3 and resets the counter to 0.
                if (lastStageCleared < stage)
                {
                    numberOfAttempt++;
                    AnalyticsCenter.SendEvent(string.Format("stage attempt:{0}", stage), numberOfAttempt);

                    if (status == COMPLETION_STATUS.COMPLETE)
                    {
                        AnalyticsCenter.SendEvent(string.Format("stage reached:{0}", stage));
                        lastStageCleared = stage;
                        numberOfAttempt = 0;
                    }
                }
                else
                {
                    // Replaying a cleared stage counts retries for that stage only. The first
                    // replay of stage 2 stores 1, and the next replay makes it 2.
                    if (!numberOfRetry.ContainsKey(stage))
                    {
                        numberOfRetry.Add(stage, 1);
                    }
                    else
                    {
                        numberOfRetry[stage]++;
                    }

                    AnalyticsCenter.SendEvent(string.Format("stage retry:{0}", stage), numberOfRetry[stage]);
                }

                // Saved after every stage game so the counters survive a restart; endless games
                // change none of them and skip the save.
                Save();
            }
            else
            {
                AnalyticsCenter.SendEvent("endless score", scoreParam);
                if (isBestScore)
                {
                    AnalyticsCenter.SendEvent(string.Format("endless bestscore"), scoreParam);
                }
            }

            string time = gameType == GAME_TYPE.STAGE ? "stage " : "game ";
            time += "time";
            // Gives "stage time:5" for stage 5, or "game time" for endless play; the second event
            // adds " no ads" and subtracts adsDelta.
            AnalyticsCenter.SendEvent(string.Format("{0}{1}", time, gameType == GAME_TYPE.STAGE ? ":" + stage : string.Empty), gameTime);
            time += " no ads";
            AnalyticsCenter.SendEvent(string.Format("{0}{1}", time, gameType == GAME_TYPE.STAGE ? ":" + stage : string.Empty), gameTime - adsDelta);

            //Send death item
            deathItem = deathItem.Trim('(');
            // deathItem was trimmed of '(' at both ends just above, so it must not be null or
            // EndGame throws before this event.
            AnalyticsCenter.SendEvent(string.Format("death item:{0}", deathItem));
        }

        public static void StarsCollected(int totalCount, int stageCount, int stage = -1)
        {
            AnalyticsCenter.SendEvent("stars", totalCount);
            AnalyticsCenter.SendEvent(string.Format("stage stars:{0}", stage), stageCount);
        }

        public static void ResourcesEarned(string name, float amount, string itemType, string itemId)
        {
            Dictionary<string, object> param = new Dictionary<string, object>
            {
               { "name", name },
               { "amount" , amount },
               { "itemType", itemType },
               { "itemId", itemId}
            };
            AnalyticsCenter.SendEvent(CommonEventName.EarnedResources, param);
        }

        public static void ResourcesSpent(string name, float amount, string itemType, string itemId)
        {
            Dictionary<string, object> param = new Dictionary<string, object>
            {
               { "name", name },
               { "amount" , amount },
               { "itemType", itemType },
               { "itemId", itemId}
            };
            AnalyticsCenter.SendEvent(CommonEventName.SpentResources, param);
        }

        public static void StartRewarded()
        {
            adsStarted = UnityEngine.Time.unscaledTime;
        }

        public static void TryBuy(string item)
        {
            AnalyticsCenter.SendEvent(string.Format("try buy:{0}", item));
        }

        public static void Bought(string item)
        {
            AnalyticsCenter.SendEvent(string.Format("buy:{0}", item));
        }

        public static void FailBuy(string item, string failReason)
        {
            AnalyticsCenter.SendEvent(string.Format("error buy:{0}{1}", item, failReason));
        }

        public static void UnlockSkin(string skin)
        {
            AnalyticsCenter.SendEvent(string.Format("unlock skin:{0}", skin));
        }

        public static void AchievementUnlocked(string achievement, int value)
        {
            AnalyticsCenter.SendEvent(string.Format("achievement unlocked:{0}{1}", achievement, value));
        }

        public static void OpenMenu(string menu)
        {
            AnalyticsCenter.SendEvent(string.Format("menu open:{0}", menu));
            // Reopening a menu restarts its timer instead of throwing on a duplicate key.
            if (startMenuTime.ContainsKey(menu))
            {
                startMenuTime[menu] = UnityEngine.Time.unscaledTime;
            }
            else
            {
                startMenuTime.Add(menu, UnityEngine.Time.unscaledTime);
            }
        }

        public static void CloseMenu(string menu)
        {
            // The menu must have been opened through OpenMenu first, or the dictionary indexer
            // throws KeyNotFoundException.
            var time = UnityEngine.Time.unscaledTime - startMenuTime[menu];

            AnalyticsCenter.SendEvent(string.Format("menu time:{0}", menu), time);
        }

        #region HELPERS
        private static void Init()
        {
            // Non-null means the counters were already loaded, so they are not read again over the
            // values in memory.
            if (numberOfRetry != null)
            {
                return;
            }

            numberOfRetry = new Dictionary<int, int>();

            JSONObject data = DataCache.GetJSONObject(EVENTS_CACHEKEY);
            if (data == null)
            {
                return;
            }

            foreach (string key in data.Keys)
            {
                int stage;
                // Only numeric keys are retry counts; this skips the lastStageCleared and
                // numberOfAttempt entries that Save writes next to them.
                if (!int.TryParse(key, out stage))
                {
                    continue;
                }

                numberOfRetry.Add(stage, data[key]);
            }

            lastStageCleared = data["lastStageCleared"];
            numberOfAttempt = data["numberOfAttempt"];
        }

        private static void Save()
        {
            JSONObject data = new JSONObject();
            // Stores each retry count under its stage number as a string, which Init parses back;
            // the two named fields follow.
            foreach (var numberOfRetryEntry in numberOfRetry)
            {
                data.Add(numberOfRetryEntry.Key.ToString(), numberOfRetryEntry.Value);
            }
            data.Add("lastStageCleared", lastStageCleared);
            data.Add("numberOfAttempt", numberOfAttempt);

            DataCache.CacheJSONObject(EVENTS_CACHEKEY, data);
        }
        #endregion
    }
}
