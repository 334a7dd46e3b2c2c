/*
 * Base for a script on an achievement prefab that holds the Achievement model injected through
 * Init; subclasses can override Init to show it.
 */
using AlreNor.Services.MetaGame.Achievements.Model;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Achievements.Unity
{
    public abstract class AchievementComponent : MonoBehaviour
    {
        public AchievementComponent(Achievement achievement)
        {
            Init(achievement);
        }

        /**
         * Gets the current Achievement model
         */
        public Achievement Achievement { get; private set; }

        /**
         * Injects the Achievement model
         */
        public virtual void Init(Achievement achievement)
        {
            Achievement = achievement;
        }
    }
}
