/*
 * Shows a hub feature image promotion. BeforeLoading runs the base step and hides the feature
 * field, and FailedPromotion hides it too. DisplayAds loads the sprite and, on the main thread,
 * shows the field, sets the sprite with preserved aspect, enables the image and button, and wires
 * clicks to OnClickAds.
 */
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class HUBFeatureImage : CrossPromotionBehaviour
    {
        [SerializeField] private GameObject FeatureField;

        protected override void FailedPromotion()
        {
            FeatureField.SetActive(false);
        }

        protected override void BeforeLoading()
        {
            base.BeforeLoading();
            FeatureField.SetActive(false);
        }
        
        protected override void DisplayAds(CrossPromotionModel promotion)
        {
            promotion.PromotionMedia
                .GetSprite()
                .ThenInMainThread(sprite =>
                {
                    // A destroyed Unity object compares false, so a sprite arriving after
                    // destruction is dropped.
                    if (!this)
                    {
                        return;
                    }
                    FeatureField.SetActive(true);
                    Image.sprite = sprite;
                    Image.preserveAspect = true;
                    Image.enabled = true;
                    Button.enabled = true;
                    // IsLoading is cleared only when a sprite loads.
                    IsLoading = false;
                    Button.onClick.AddListener(OnClickAds);
                });
        }
    }
}
