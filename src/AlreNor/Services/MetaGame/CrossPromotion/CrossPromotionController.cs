/*
 * Fetches cross-promotions from the backend by format. The public overload maps a
 * CROSSPROMOTION_TYPE to its CrossPromotionFormat, whose format name and video flag drive the
 * request. The response's application object is parsed into a CrossPromotionModel, stored in
 * promotions under the format name, and returned.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.NET;
using RSG;
using UnityEngine;


namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public static class CrossPromotionController
    {
        /// <summary>
        /// Keyed by format name; created lazily and overwritten by each successful fetch of that
        /// format.
        /// </summary>
        public static Dictionary<string, CrossPromotionModel> promotions;

        /// <summary>
        /// Gives each type its backend format name, expected pixel size and whether it is a video.
        /// </summary>
        public static Dictionary<CROSSPROMOTION_TYPE, CrossPromotionFormat> crossPromotionAdsTypes =
            new Dictionary<CROSSPROMOTION_TYPE, CrossPromotionFormat>()
            {
                {
                    CROSSPROMOTION_TYPE.POPUP, new CrossPromotionFormat("popup", 900, 1500)
                },
                {
                    CROSSPROMOTION_TYPE.HUB_FEATURE, new CrossPromotionFormat("hub_feature", 720, 400)
                },
                {
                    CROSSPROMOTION_TYPE.VIDEO_404_434, new CrossPromotionFormat("video_404_434", 404, 434, true)
                },
            };

        public static IPromise<CrossPromotionModel> GetPromotion(CROSSPROMOTION_TYPE type, string targetDevice = null)
        {
            // A type absent from this map makes the indexer throw KeyNotFoundException before any
            // promise is returned.
            var crossPromotionFormat = crossPromotionAdsTypes[type];
            var adsType = crossPromotionFormat.adsType;
            bool isVideo = crossPromotionFormat.isVideo;
            return GetPromotion(adsType, isVideo, targetDevice);
        }

        static IPromise<CrossPromotionModel> GetPromotion(string adsType, bool isVideo, string targetDevice)
        {
            // Each call sends a new request; promotions is written below but not consulted before
            // the request.
            if (promotions == null)
            {
                promotions = new Dictionary<string, CrossPromotionModel>();
            }

            if (adsType == null)
            {
                return Promise<CrossPromotionModel>.Rejected(new AlreNorError(Services.DevTools.Request.ERROR_STATUS.UNKNOWN_ERROR, "Ads Type is not registered in SDK."));
            }
            else
            {
                // The request body carries the format name and a platform, "android" when
                // targetDevice is null.
                JSONObject param = new JSONObject();
                param.Add("format", adsType);
                if(targetDevice!=null)
                    param.Add("platform", targetDevice);
                else
                    param.Add("platform", "android");
                return RequestHandler.Post("/public/cross_promotion/get", param, true).Then(response =>
                {
                    // Init runs InitWithCheck and ignores its result, so a promotion with missing
                    // fields is still stored and returned, with the fields after the first missing
                    // one left unset.
                    var cpm = new CrossPromotionModel(isVideo, adsType);
                    var app = response.Data["application"].AsObject;
                    cpm.Init(app);
                    if (promotions.ContainsKey(adsType))
                    {
                        promotions[adsType] = cpm;
                    }
                    else
                    {
                        promotions.Add(adsType, cpm);
                    }

                    return cpm;
                });
            }

        }
    }

    public class CrossPromotionFormat
    {
        public CrossPromotionFormat(string adsType, int width, int height, bool isVideo = false)
        {
            this.adsType = adsType;
            this.size = new Vector2(width, height);
            this.isVideo = isVideo;
        }

        public string adsType { get; private set; }
        public Vector2 size { get; private set; }
        public bool isVideo { get; private set; }
    }
}
