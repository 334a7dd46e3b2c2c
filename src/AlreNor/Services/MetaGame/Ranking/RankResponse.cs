/*
 * Parses a ranking reply into its list of entries and the signed-in player's own entry, and writes
 * both back in the same JSON shape.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.MetaGame.Ranking
{
    /// <summary>
    /// The ranks of a rank id, best first, and the signed-in player's own place.
    /// </summary>
    public class RankResponse : JSONBasedClass
    {
        public List<RankEntry> Ranks { get; private set; }
        public RankEntry Mine { get; private set; }

        public override void Init(JSONObject json)
        {
            // Each Init builds a fresh list, so a second Init replaces the entries instead of
            // adding to them.
            Ranks = new List<RankEntry>();
            foreach (JSONNode node in json["ranks"].Children)
            {
                var entry = new RankEntry();
                entry.Init(node.AsObject);
                Ranks.Add(entry);
            }
            Mine = new RankEntry();
            Mine.Init(json["mine"].AsObject);
        }

        public override JSONObject ToJSON()
        {
            var ranks = new JSONArray();
            // Entries are written in list order, so the order read from "ranks" survives a round
            // trip.
            foreach (var entry in Ranks)
            {
                ranks.Add(entry.ToJSON());
            }
            return new JSONObject
            {
                { "ranks", ranks },
                { "mine", Mine.ToJSON() }
            };
        }
    }
}
