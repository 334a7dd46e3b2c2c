/*
 * A save module for the current score and a best score per rank id, serialized to JSON as "score"
 * plus a "BestScores" array of {rankId, score} objects. Assigning Score saves at once, while Init,
 * SetBestScore and Reset only change memory.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;

namespace AlreNor.Services.CustomUserData
{
    public class ScoreSaveModule : DataSaveModule
    {
        private int _score;

        /// <summary>
        /// Keyed by rank id; "default" is the key used when callers give none.
        /// </summary>
        private Dictionary<string, int> bestScores = new Dictionary<string, int>();

        public ScoreSaveModule() : base(-1, TIME_UNIT.Seconds, false)
        {
        }

        public int Score
        {
            get => _score;
            // Every assignment calls Save, even when the value is unchanged.
            set
            {
                _score = value;

                Save();
            }
        }
        public override void Init(JSONObject json)
        {
            // Init writes the field directly, so loading data does not trigger a Save.
            _score = json["score"].AsInt;

            var scores = json["BestScores"].AsArray;
            bestScores.Clear();

            // Children that are not JSON objects are skipped; a rankId repeated in the data makes
            // Dictionary.Add throw.
            foreach (var score_node in scores.Children)
            {
                var score = score_node.AsObject;
                if (score == null)
                {
                    continue;
                }
                bestScores.Add(score["rankId"], score["score"]);
            }
        }

        public override JSONObject ToJSON()
        {
            var json = new JSONObject()
            {
                {"score", _score}
            };

            var jsonBestScores = new JSONArray();

            foreach (var pair in bestScores)
            {
                var jsonScore = new JSONObject
                {
                    {"rankId", pair.Key},
                    {"score", pair.Value}
                };

                jsonBestScores.Add(jsonScore);
            }

            json.Add("BestScores", jsonBestScores);

            return json;
        }

        /// <summary>
        /// Overwrites unconditionally: with 50 stored, SetBestScore(30) leaves 30, so callers must
        /// compare scores themselves.
        /// </summary>
        public void SetBestScore(int score, string rankId = "default")
        {
            if (bestScores.ContainsKey(rankId))
            {
                bestScores.Remove(rankId);
            }

            bestScores.Add(rankId, score);
        }

        public int GetBestScore(string rankId = "default")
        {
            // An unknown rank id reads as 0 rather than throwing.
            return bestScores.ContainsKey(rankId) ? bestScores[rankId] : 0;
        }

        public override void Reset()
        {
            base.Reset();
            _score = 0;
            bestScores = new Dictionary<string, int>();
        }
    }
}
