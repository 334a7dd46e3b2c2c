/*
 * Runs two one-time data patches, each guarded by a boolean cache key so that once it is marked
 * done it is skipped on later calls. PatchShop replays the level achievement for the current
 * level, grants each returned product and shows the matching skins. PatchRewardedSkinsUnlock sends
 * unlock analytics again for rewarded skins the player already owns.
 */
using DG.Tweening;
using AlreNor.Libs;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;
using System.Collections.Generic;
using UnityEngine;

public class Patcher : MonoBehaviour
{
    #region UNITY CALLS
    #endregion

    public void StartPatching()
    {
        PatchShop();

        PatchRewardedSkinsUnlock();
    }

    private void PatchShop()
    {
        string key = "ShopAchievementLevelPatchKey2";

        if (DataCache.GetValue(key, false))
        {
            return;
        }

        int level = GameManager.Instance.levelManager.currentLevel;
        GameManager.Instance.achievementManager.SendLevelAchievement(level, true).ThenInMainThread((rewards) =>
        {
            if (rewards != null && rewards.Count > 0)
            {
                List<Skin> rewardedSkins = new List<Skin>();
                foreach (ShopProduct reward in rewards)
                {
                    // Each reward's quantity is raised asynchronously, and its skin joins the
                    // popup list without waiting for that to finish.
                    reward.AddQuantity(1).ThenInMainThread((i) =>
                    {
                        GameManager.Instance.analyticsManager.SendUnlock(reward);
                        GameManager.Instance.shopManager.UpdateShopUI();
                    });
                    rewardedSkins.Add(GameManager.Instance.shopManager.GetSkinWithId(reward.ProductId));
                }

                SkinPopupManager.Instance.ShowUnlocks(rewardedSkins);
            }

            DataCache.CacheValue(key, true);


        }).CatchInMainThread((err) =>
        {

            // The patch is marked done even on error, so a failed request is not tried again on
            // later starts.
            DataCache.CacheValue(key, true);
        });
    }

    private void PatchRewardedSkinsUnlock()
    {
        string key = "PatchRewardedSkinsUnlockKey";

        if (DataCache.GetValue(key, false))
        {
            return;
        }

        var skins = GameManager.Instance.shopManager.skins;

        if (skins == null) return;

        // The key is set only after a null skin list has returned early, so the patch runs again
        // next time if skins were not yet loaded.
        DataCache.CacheValue(key, true);

        foreach (Skin s in skins)
        {
            if (s.GetType() == SkinType.Rewarded)
            {
                if (s.product.IsOwned)
                {
                    GameManager.Instance.analyticsManager.SendUnlock(s.product);
                }
            }
        }
    }
}
