/*
 * Shows a cross-promotion as a banner image. Once the media sprite loads, it enables the Image and
 * Button, sets the sprite, hooks clicks to OnClickAds and sizes the element to fit the screen.
 * ResizeElement can run here because the base class stores the promotion before calling
 * DisplayAds, and load failures are only logged.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.GamingCloud;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class CrossPromotionBanner : CrossPromotionBehaviour
    {
        public CrossPromotionBanner() : base()
        {
        }

        protected override void DisplayAds(CrossPromotionModel promotion)
        {
            promotion.PromotionMedia.GetSprite().ThenInMainThread(sprite =>
            {
                Image.enabled = true;
                Button.enabled = true;
                Image.sprite = sprite;
                Button.onClick.AddListener(OnClickAds);

                ResizeElement(GetComponent<RectTransform>());
                return;
            }).CatchInMainThread(err =>
            {
                Debug.LogError(err);
            });
        }

    }
}
