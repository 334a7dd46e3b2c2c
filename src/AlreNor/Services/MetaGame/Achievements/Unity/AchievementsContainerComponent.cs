/*
 * Fills a container object with one prefab instance per achievement, using the catalogue a
 * subclass supplies through GetAchievements.
 */
using System;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Achievements.Unity
{
    public abstract class AchievementsContainerComponent : MonoBehaviour
    {
        public GameObject AchievementsContainer;
        public GameObject AchievementPrefab;

        protected AchievementsContainerComponent()
        {
        }

        protected abstract IPromise<AchievementsCatalogue> GetAchievements();

        /// <summary>
        /// Throws when no prefab is set. Old children are destroyed right away, before the
        /// catalogue arrives, and new items are added in dictionary order once it resolves.
        /// </summary>
        public void Init()
        {
            if (AchievementPrefab == null) throw new Exception("Achievements Prefab was not defined");
            foreach (var child in AchievementsContainer.GetChildren()) Destroy(child);

            GetAchievements().Then(catalogue =>
            {
                foreach (var shopAchievement in catalogue.Achievements.Values) InitProduct(shopAchievement);
            });
        }

        /// <summary>
        /// Throws when the prefab has no AchievementComponent, after the instance has already been
        /// created under the container.
        /// </summary>
        protected virtual void InitProduct(Achievement achievement)
        {
            var achievementContainer = Instantiate(AchievementPrefab, AchievementsContainer.transform);
            // ---- Add Achievement Component (based on achievementContainer prefab)
            var achievementComponent = achievementContainer.GetComponent<AchievementComponent>();
            if (achievementComponent == null)
                throw new Exception(
                    "The Achievement Prefab does not have a AchievementComponent script attached");
            achievementComponent.Init(achievement);
        }
    }
}
