using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using RSG;

namespace AlreNor.Services.MetaGame.Ranking
{
    public static class Ranks
    {
        /// <summary>
        /// The best players of all for that rank id.
        /// </summary>
        public static IPromise<RankResponse> GetGlobalRanks(string rankId)
        {
            return GetRanks("/rank/get/global", rankId);
        }

        /// <summary>
        /// The signed-in player and the friends, for that rank id.
        /// </summary>
        public static IPromise<RankResponse> GetFriendsRanks(string rankId)
        {
            return GetRanks("/rank/get/friends", rankId);
        }

        private static IPromise<RankResponse> GetRanks(string route, string rankId)
        {
            JSONObject parameters = new JSONObject();
            parameters.Add("rank_id", rankId);
            return RequestHandler.Post(route, parameters).Then(response =>
            {
                var ranks = new RankResponse();
                ranks.Init(response.Data["rank"].AsObject);
                return ranks;
            });
        }
    }
}
