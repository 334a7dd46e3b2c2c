/*
 * Fills a cross promotion slot each time it is enabled. It hides the white container, video, image
 * and optional shadow, then asks CrossPromotionManager.Instance.CheckAndDisplayCrossPromo for this
 * slot's type. It then enables either the video RawImage or the fetched sprite, sets the title and
 * click URL, and reveals the container. On disable, the promotion's slug is passed to
 * HideCrossPromo so the manager can reset its video player.
 */
using AlreNor.Services.DevTools;
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.UI;

namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class CrossPromotionMediasView : MonoBehaviour
    {
        // This script is attached to PopUp, Banner and Square gameobject (including their CrossPromotionableImage button) -> then clicking on the create image button will permit to override our automatically generated media to your own CrossPromoMedia
        public CROSSPROMOTION_TYPE crossPromotionType;
        public GameObject whiteContainer;
        public RawImage videoContainer;
        public Image image;
        public Text gameTitle;
        public Image shadow;

        private string crossPromoUrl;
        private CrossPromotionModel promotedApplication;

        private void OnEnable()
        {
            // Because this runs on every enable, each re-enable requests a new display and another
            // impression.
            DisplayUI();
        }

        private void DisplayUI()
        {
            // Everything starts hidden, so if the promise rejects (for example when the video is
            // not prepared) the slot simply stays hidden.
            whiteContainer.SetActive(false);
            videoContainer.enabled = false;
            image.enabled = false;
            if (shadow != null)
            {
                shadow.enabled = false;
            }
            CrossPromotionManager.Instance.CheckAndDisplayCrossPromo(crossPromotionType)
                .Then(crossPromotionApp =>
                {
                    if (crossPromotionApp.IsVideo)
                    {
                        videoContainer.enabled = true;
                    }
                    else
                    {
                        image.enabled = true;
                        crossPromotionApp.PromotionMedia.GetSprite()
                            .Then(sprite =>
                            {
                                image.sprite = sprite;
                            });
                    }
                    // promotedApplication is set only after a promotion resolves; OnDisable uses
                    // null to skip HideCrossPromo.
                    promotedApplication = crossPromotionApp;
                    gameTitle.text = crossPromotionApp.Name;
                    // GoToStore later sends a GET request to this URL after opening the store.
                    crossPromoUrl = crossPromotionApp.Links.GetURL();
                    whiteContainer.SetActive(true);
                    if (shadow != null)
                    {
                        shadow.enabled = true;
                    }
                });
        }

        private void OnDisable()
        {
            // Nothing was displayed, so there is no slug to build the video player key from.
            if (promotedApplication == null)
            {
                return;
            }
            CrossPromotionManager.Instance.HideCrossPromo(promotedApplication.Slug, crossPromotionType);
        }

        public void GoToStore()
        {
            Singleton<AppstoreHandler>.Instance.openAppInStore(promotedApplication.AndroidAppId);
            AlreNor.Tools.NET.WebRequest.GetRequest(crossPromoUrl);
        }
        
        public void OnValidate()
        {
            // OnValidate runs in the editor and sizes the RectTransform to the size configured for
            // the chosen type.
            gameObject.GetComponent<RectTransform>().sizeDelta = CrossPromotionController.crossPromotionAdsTypes[crossPromotionType].size;
        }
    }
}
