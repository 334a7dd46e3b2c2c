using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using AlreNor.Services.DevTools;
using UnityEngine;
using UnityEngine.Video;
using RSG;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class CrossPromotionManager : MonoBehaviour
    {
        public static Dictionary<string, VideoPlayer> CrossPromotionVideoPlayer = new Dictionary<string, VideoPlayer>();
        public RenderTexture texture; // Get the RenderTexture for the video
        public List<CROSSPROMOTION_TYPE> PreloadTypes;  // The CrossPromotionTypes to preload at the start of the game

        private static CrossPromotionManager _instance;

        private Dictionary<CROSSPROMOTION_TYPE, IPromise<CrossPromotionModel>> CachedPromises = new Dictionary<CROSSPROMOTION_TYPE, IPromise<CrossPromotionModel>>();

        public static CrossPromotionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new Exception(
                        "You should have put this script to a GameObject");
                }
                else
                {
                    return _instance;
                }
            }
        }

        // Get AlreNor MetaGame crosspromo settings through the API, and preload data for LevelEnd crosspromotions
        void Start()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject); // Doesn't support so much multiple instances
                return;
            }
            if (_instance == null)
            {
                _instance = this;
            }
            Init(PreloadTypes);
            DontDestroyOnLoad(gameObject);
        }

        public IPromise Init(CROSSPROMOTION_TYPE crossPromotionType)
        {
            List<CROSSPROMOTION_TYPE> crossPromotionTypes = new List<CROSSPROMOTION_TYPE>();
            crossPromotionTypes.Add(crossPromotionType);
            return Init(crossPromotionTypes);
        }

        public IPromise Init(List<CROSSPROMOTION_TYPE> crossPromotionTypes)
        {
            List<IPromise<CrossPromotionModel>> promises = new List<IPromise<CrossPromotionModel>>();
            foreach (CROSSPROMOTION_TYPE crossPromotionType in crossPromotionTypes)
            {
                if (CachedPromises.ContainsKey(crossPromotionType))
                {
                    promises.Add(CachedPromises[crossPromotionType]);
                }
                else
                {
                    IPromise<CrossPromotionModel> promotionPromise = CrossPromotionController.GetPromotion(crossPromotionType);
                    promotionPromise.Catch(err => {
                        CachedPromises.Remove(crossPromotionType);
                    });
                    CachedPromises.Add(crossPromotionType, promotionPromise);
                    promises.Add(promotionPromise);
                }
            }
            
            // Preload our videos
            return Promise<CrossPromotionModel>.All(promises)
                .Then(crossPromotionData =>
                {
                    foreach (CrossPromotionModel adData in crossPromotionData)
                    {
                        if (!adData.IsVideo) continue;
                        // Preload our video in advance, so we don't need to wait too much for the cross promo to display
                        // Prepare inner videoPlayer
                        string key = adData.Slug + '_' + adData.AdsType;
                        if (!CrossPromotionVideoPlayer.ContainsKey(key))
                        {
                            VideoPlayer videoPlayer = gameObject.AddComponent<VideoPlayer>();
                            videoPlayer.source = VideoSource.Url;
                            videoPlayer.url = adData.PromotionMedia.URL;
                            videoPlayer.isLooping = true;
                            videoPlayer.playOnAwake = false; // Just preload it, for later usage
                            videoPlayer.aspectRatio = VideoAspectRatio.FitOutside; // Our render texture will take the full image (so we may have some black bars)
                            videoPlayer.audioOutputMode = VideoAudioOutputMode.Direct;
                            videoPlayer.SetDirectAudioMute(0, true);
                            videoPlayer.Prepare();
                            videoPlayer.Pause();
                            videoPlayer.frame = 0; // Go back at 0:00 for the video
                            CrossPromotionVideoPlayer.Add(key, videoPlayer);
                        }
                    }
                    return Promise.Resolved();
                });
        }
        
        // Try to display our cross promo of the required CrossPromotionType
        public IPromise<CrossPromotionModel> CheckAndDisplayCrossPromo(CROSSPROMOTION_TYPE crossPromotionType)
        {
            string adType = CrossPromotionController.crossPromotionAdsTypes[crossPromotionType].adsType;
            bool promotionDataIsOutdated = CrossPromotionController.promotions == null || !CrossPromotionController.promotions.ContainsKey(adType);
            string crossPromoVideoPlayerKey = CrossPromotionController.promotions != null && CrossPromotionController.promotions.ContainsKey(adType) ? CrossPromotionController.promotions[adType].Slug + '_' + adType : String.Empty;
            bool videoAreNotSetupYet = CrossPromotionController.crossPromotionAdsTypes[crossPromotionType].isVideo
                                       && (CrossPromotionVideoPlayer == null || !CrossPromotionVideoPlayer.ContainsKey(crossPromoVideoPlayerKey));

            // If our user don't have any data yet, or the video isn't set up yet, need to preload our promo target
            if (promotionDataIsOutdated || videoAreNotSetupYet)
            {
                return Init(crossPromotionType)
                    .Then(() =>
                    {
                        crossPromoVideoPlayerKey = CrossPromotionController.promotions.ContainsKey(adType) ? CrossPromotionController.promotions[adType].Slug + '_' + adType : String.Empty;
                        return DisplayCrossPromo(crossPromotionType);
                    });
            }
            // Otherwise, we just display our ad
            return DisplayCrossPromo(crossPromotionType);
        }

        public IPromise<CrossPromotionModel> DisplayCrossPromo(CROSSPROMOTION_TYPE crossPromotionType)
        {
            string adType = CrossPromotionController.crossPromotionAdsTypes[crossPromotionType].adsType;
            string videoPlayerKey = (CrossPromotionController.promotions != null && CrossPromotionController.promotions.ContainsKey(adType)) ? CrossPromotionController.promotions[adType].Slug + '_' + adType : String.Empty;
            CrossPromotionModel crossPromoModel = CrossPromotionController.promotions[adType];
            TrackImpression(adType);
            //  Here launch the scene itself (CrossPromotionSquare, CrossPromotionBanner...)
            CachedPromises.Remove(crossPromotionType);
            if (crossPromoModel.IsVideo)
            {
                //  If the video must be displayed, then display it
                CrossPromotionVideoPlayer[videoPlayerKey].targetTexture = texture;
                CrossPromotionVideoPlayer[videoPlayerKey].Play();
                if (!CrossPromotionVideoPlayer[videoPlayerKey].isPrepared)
                {
                    // Reject so the calling application will not have to display another App (so it will display our default button or image it want)
                    return Promise<CrossPromotionModel>.Rejected(new Exception("Video is not ready to be displayed"));
                }
            }
            // Else, we will display the ad ourself in a CrossPromoMedia (the one attached to all gameobject in Prefabs/CrossPromotion/CrossPromotionMediasController with overriden custom PNGs if any)
            //  For good practice, (memory consumption, bandwidth consumption), but also for Top Games rules, after the display, relaunch the image and video preload for this adType
            Init(crossPromotionType);
            return Promise<CrossPromotionModel>.Resolved(crossPromoModel);
        }

        public void HideCrossPromo(string appSlug, CROSSPROMOTION_TYPE adTypeEnum)
        {
            // Reset the video player, so the next video it will display will start at 0:00
            // Reset the video texture (so no blink will occur when the 
            if (CrossPromotionController.crossPromotionAdsTypes[adTypeEnum].isVideo)
            {
                string adType = CrossPromotionController.crossPromotionAdsTypes[adTypeEnum].adsType;
                string videoPlayerKey = appSlug + '_' + adType;
                if (CrossPromotionVideoPlayer.ContainsKey(videoPlayerKey))
                {
                    CrossPromotionVideoPlayer[videoPlayerKey].targetTexture = null;
                    CrossPromotionVideoPlayer[videoPlayerKey].Pause();
                    CrossPromotionVideoPlayer[videoPlayerKey].frame = 0; // Go back at 0:00 for the video
                }
            }
        }

        // This function is sent when the ad is actually displayed
        public void TrackImpression(string adType)
        {
            AlreNor.Tools.NET.WebRequest.GetRequest(CrossPromotionController.promotions[adType].ImpressionTrackingLinks.GetURL());
        }
    }
}
