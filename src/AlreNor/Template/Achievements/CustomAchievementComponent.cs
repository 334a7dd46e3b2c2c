/*
 * One entry in an achievement list. Init stores the shared popup and fills the name, a progress
 * bar for the next threshold and the prize icon, which loads asynchronously from the shop product.
 * Clicking the entry, through a Button that is added if the object lacks one, opens the popup for
 * that threshold.
 */
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Achievements.Unity;
using AlreNor.Services.UI.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Achievements
{
    public class CustomAchievementComponent : AchievementComponent
    {

        public Text Name;
        public GameObject ProgressBar;
        public Image RewardIcon;

        private CustomAchievementPopupComponent _achievementPopupComponent;

        public CustomAchievementComponent(Achievement achievement) : base(achievement)
        {
        }

        public void Start()
        {
            Button button = gameObject.GetComponent<Button>();
            if (button == null)
            {
                button = gameObject.AddComponent<Button>();
            }

            // The popup is checked at click time, so Init may run before or after Start, but
            // clicking before Init throws.
            button.onClick.AddListener(() =>
            {
                if (_achievementPopupComponent == null)
                {
                    throw new System.Exception("The AchievementPopupComponent was not found on the popup game object");
                }
                _achievementPopupComponent.Show(Achievement.GetNextThreshold()).Then(() =>
                {
                    Debug.Log("Calimed reward");
                }).Catch(Debug.Log);
            });
        }
        
        public void Init(Achievement achievement, CustomAchievementPopupComponent achievementPopupComponent)
        {            
            base.Init(achievement);

            _achievementPopupComponent = achievementPopupComponent;
            
            // The threshold is read once here; the progress bar and icon are not refreshed when
            // progress changes.
            AchievementThreshold threshold = Achievement.GetNextThreshold();
            
            Name.text = Achievement.Name;

            ProgressBarComponent progressBarComponent = ProgressBar.GetComponent<ProgressBarComponent>();
            progressBarComponent.Init(threshold);

            // The icon is set only when both promises resolve; a failure leaves the previous
            // sprite.
            threshold.Prize.GetShopProduct().Then(shopProduct => shopProduct.GetIcon()).Then((sprite) =>
            {
                RewardIcon.sprite = sprite;
            });
        }
    }
}
