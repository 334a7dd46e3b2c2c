/*
 * Fills the inherited achievements list from AchievementsController.GetAll when the component
 * starts. Each achievement gets an instance of the prefab, whose CustomAchievementComponent
 * receives the achievement and the shared Popup.
 */
using System;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Achievements.Unity;
using RSG;
using UnityEngine;

namespace AlreNor.Template.Achievements
{
    public class CustomAchievementsContainerComponent : AchievementsContainerComponent
    {

        public CustomAchievementPopupComponent Popup;

        private void Start()
        {
            Init();
        }

        protected override IPromise<AchievementsCatalogue> GetAchievements()
        {
            return AchievementsController.GetAll();
        }

        protected override void InitProduct(Achievement achievement)
        {
            // The prefab must carry CustomAchievementComponent; otherwise the object is still
            // instantiated before the exception is thrown.
            var obj = Instantiate(AchievementPrefab, AchievementsContainer.transform);
            var customAchievementComponent = obj.GetComponent<CustomAchievementComponent>();
            if (customAchievementComponent == null)
            {
                throw new Exception("The Achievement Prefab does not have a AchievementComponent script attached");
            }
            customAchievementComponent.Init(achievement, Popup);
            
        }
    }
}
