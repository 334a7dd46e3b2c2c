using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.MetaGame.CrossPromotion;
using RSG;

namespace AlreNor.Services.MetaGame.HubApps
{
    public static class GlobalAppManager
    {
        /// <summary>
        /// The studio's other apps: those of the organization named (the app's own when empty), this app left out.
        /// Apps whose promotion data is incomplete are skipped.
        /// </summary>
        public static IPromise<List<CrossPromotionModel>> GetOtherApps(string orgSlug)
        {
            JSONObject parameters = new JSONObject();
            parameters.Add("orgSlug", orgSlug);
            return RequestHandler.Post("/public/application/get/others", parameters).Then(response =>
            {
                List<CrossPromotionModel> apps = new List<CrossPromotionModel>();
                foreach (JSONNode node in response.Data["applications"].Children)
                {
                    CrossPromotionModel app = new CrossPromotionModel();
                    if (app.InitWithCheck(node.AsObject))
                    {
                        apps.Add(app);
                    }
                }
                return apps;
            });
        }
    }
}
