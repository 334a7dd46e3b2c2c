/*
 * Base component for cross-promotion displays: on first enable it hides its Image and Button, asks
 * CrossPromotionController for a promotion of AdsType, stores it and hands it to the subclass's
 * DisplayAds. Subclasses may hook BeforeLoading and FailedPromotion. ResizeElement and OnClickAds
 * both read the stored promotion.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.GamingCloud;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace AlreNor.Services.MetaGame.CrossPromotion
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(Button))]
    public abstract class CrossPromotionBehaviour : MonoBehaviour
    {
        [SerializeField] protected CROSSPROMOTION_TYPE AdsType;

        [SerializeField] protected Image Image;

        [SerializeField] protected Button Button;

        [SerializeField] protected float widthScale = 0.8f;

        [SerializeField] protected float heightScale = 0.8f;

        CrossPromotionModel _promotion;
        private bool alreadyEnabled;

        protected CrossPromotionBehaviour() : base()
        {
        }

        public bool IsLoading { get; protected set; }

        private void OnEnable()
        {
            // The request runs only on the first enable of an instance; later enables keep
            // whatever is already displayed.
            if (alreadyEnabled)
            {
                return;
            }
            alreadyEnabled = true;
            Image.enabled = false;
            Button.enabled = false;
            BeforeLoading();
            IsLoading = true;
            CrossPromotionController.GetPromotion(AdsType).Then(promo =>
            {
                // Stored before DisplayAds because ResizeElement and OnClickAds read _promotion.
                _promotion = promo;
                DisplayAds(promo);
                return promo;
            }).CatchInMainThread(err =>
            {
                Debug.LogError(err);
                FailedPromotion();
                IsLoading = false;
            });
        }

        protected virtual void BeforeLoading()
        {
        }

        protected virtual void FailedPromotion()
        {
        }

        protected virtual void OnClickAds()
        {
            // With no usable link, no analytics event is sent and no URL is opened.
            string URL = _promotion.Links.GetURL();
            if (URL == null)
            {
                return;
            }
            AnalyticsCenter.SendEvent("CROSSPROMO_CLICKED", new Dictionary<string, object>()
            {
                {"APP_NAME", _promotion.Name },
                {"TYPE", _promotion.AdsType }
            }, AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);

            UnityEngine.Application.OpenURL(URL);
        }

        protected abstract void DisplayAds(CrossPromotionModel promotion);

        /// <summary>
        /// Scales the media's native size by the smaller of the two screen ratios so it fits both
        /// limits. For a 1080x1920 screen with 0.8 scales and 900x1500 media, the ratios are
        /// 864/900 = 0.96 and 1536/1500 = 1.024, so the size becomes 864x1440.
        /// </summary>
        protected void ResizeElement(RectTransform transform)
        {
            float widthPixelsScale = (Screen.width * widthScale) / _promotion.PromotionMedia.Width;
            float heightPixelsSacle = (Screen.height * heightScale) / _promotion.PromotionMedia.Height;
            Vector2 elementScale = new Vector2(_promotion.PromotionMedia.Width, _promotion.PromotionMedia.Height);
            transform.sizeDelta = elementScale * (widthPixelsScale < heightPixelsSacle ? widthPixelsScale : heightPixelsSacle);
        }
    }
}
