using AlreNor.Services.MetaGame.Achievements.Model;
using RSG;

namespace AlreNor.Services.MetaGame.Achievements
{
    public static class AchievementsSDK
    {
        /// <summary>
        /// <para>Load all Achievements catalogue from API</para>
        /// </summary>
        public static IPromise<AchievementsCatalogue> GetAll(bool isAdmin, bool forceReset = false) => AchievementsCatalogue.Get(isAdmin, forceReset);
    }
}
