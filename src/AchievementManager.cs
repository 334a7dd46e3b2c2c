/*
 * Fetches the achievement catalogue once and reports levels reached to the achievement service.
 * Init stores the catalogue on the main thread when it arrives, and isReady turns true only after
 * that.
 */
using UnityEngine;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using RSG;
using System.Collections.Generic;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;

public class AchievementManager : MonoBehaviour 
{
    AchievementsCatalogue catalogue;

    public void Init() {
		AchievementsController.GetAll().ThenInMainThread((AchievementsCatalogue c) => {
            this.catalogue = c;
        });
    }

    public bool isReady() {
        return this.catalogue != null;
    }

    /// <summary>
    /// Writes the level under the "levels" key and claims in one call, then resolves with the
    /// reward's products; claimFromScratch is passed through unchanged.
    /// </summary>
    public IPromise<List<ShopProduct>> SendLevelAchievement(int level, bool claimFromScratch = false) {
        return AchievementsController.SetUserValueAndClaim("levels", level, claimFromScratch).ThenInMainThread((AchievementReward reward) => {
            return Promise<List<ShopProduct>>.Resolved(reward.Products);
        });
    }
}
