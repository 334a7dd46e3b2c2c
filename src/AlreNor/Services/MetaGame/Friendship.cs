using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Facebook;
using RSG;

namespace AlreNor.Services.MetaGame
{
    public static class Friendship
    {
        /// <summary>
        /// Reads the Facebook friends of the signed-in player who play the app and makes them the player's friends
        /// on the server. With replace, they replace the friends imported before; otherwise they are added.
        /// </summary>
        /// <returns>The player's friends.</returns>
        public static IPromise<List<User>> ImportAllFacebookFriends(bool replace)
        {
            FBDelegate request = new FBDelegate("me/friends?fields=id&limit=5000");
            request.StartCall();
            return request.ResultPromise.Then(result =>
            {
                JSONArray ids = new JSONArray();
                foreach (JSONNode friend in result["data"].Children)
                {
                    ids.Add(friend["id"]);
                }
                JSONObject parameters = new JSONObject();
                parameters.Add("facebook_ids", ids);
                parameters.Add("replace", replace);
                return RequestHandler.Post("/user/friends/import/facebook", parameters);
            }).Then(response =>
            {
                List<User> friends = new List<User>();
                foreach (JSONNode node in response.Data["friends"].Children)
                {
                    User friend = new User();
                    friend.Init(node.AsObject);
                    friends.Add(friend);
                }
                return friends;
            });
        }
    }
}
