/*
 * Builds a debug panel with one CustomAchievementSetterComponent row per achievement. On Start it
 * checks the prefab, destroys the container's current children, fetches the catalogue from
 * AchievementsController and instantiates one prefab row per achievement under the container.
 */
using System;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Template.Achievements
{
    public class CustomAchievementsSetterContainerComponent : MonoBehaviour
    {
        public GameObject AchievementSettersContainer;
        public GameObject AchievementSetterPrefab;
        
        private void Start()
        {
            Init();
        }

        private void Init()
        {
            // A missing prefab stops Init before any child is destroyed.
            if(AchievementSetterPrefab == null) throw new Exception("Achievement Setter Prefab was not defined");
            // Unity performs Destroy at the end of the frame; the rows are created only after the
            // catalogue promise resolves.
            foreach (var child in AchievementSettersContainer.GetChildren())
            {
                Destroy(child);
            }

            GetAchievements().Then((catalogue) =>
            {
                foreach (Achievement achievement in catalogue.Achievements.Values)
                {
                    InitProduct(achievement);
                }
            });
        }
        
        
        /// <summary>
        /// The prefab must carry CustomAchievementSetterComponent; the instance is created before
        /// the check, so a bad prefab leaves an empty row.
        /// </summary>
        private void InitProduct(Achievement achievement)
        {
            var obj = Instantiate(AchievementSetterPrefab, AchievementSettersContainer.transform);
            var customAchievementSetterComponent = obj.GetComponent<CustomAchievementSetterComponent>();
            if (customAchievementSetterComponent == null)
            {
                throw new Exception("The Achivement Setter Prefab does not have a CustomAchievementSetterComponent script attached");
            }
            customAchievementSetterComponent.Init(achievement);
            
        }

        private static IPromise<AchievementsCatalogue> GetAchievements()
        {
            return AchievementsController.GetAll();
        }
        
    }
    

}
