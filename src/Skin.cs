/*
 * Wraps one shop product as a skin, and its constructor starts three async loads: the asset bundle
 * holding its PlayerSkinScriptable, its icon sprite and its achievement threshold. IsReady reports
 * when the scriptable and the achievement lookup are done. Select and Activate wait by coroutine
 * until the scriptable exists, then activate the product and apply the skin's animator controllers
 * to the end-game animator, the shop preview and any PlayerController in the scene. The
 * achievement decides the skin type and the ad-unlock progress, and MarkRewardedWatched advances
 * that progress by one.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;
using RSG;
using Sirenix.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Skin : IComparable<Skin>
{
    public string name;
    public ShopProduct product;
    public Sprite img;
    public PlayerCell cell;
    public AchievementThreshold achievement { get; private set; }
    private PlayerSkinScriptable scriptable;

    /// <summary>
    /// Set on both success and failure, so a skin without an achievement still becomes ready while
    /// achievement stays null.
    /// </summary>
    private bool achievementFetched;

    public Skin(ShopProduct p)
    {
        product = p;
        name = p.ProductId;

        SetScriptable();
        GetImage();

        
        product.GetAchievementThreshold()
            .ThenInMainThread((a) => {

                achievementFetched = true;

                achievement = a;

            })
            .CatchInMainThread((err) => {
                achievementFetched = true;
            });
        
    }

    public bool IsReady()
    {
        // scriptable stays null if the bundle fails or lacks the asset, so such a skin never
        // reports ready.
        return product != null && scriptable != null && achievementFetched;
    }

    public RuntimeAnimatorController GetAnimatorController()
    {
        return scriptable.animatorController;
    }

    public RuntimeAnimatorController GetFinishAnimatorController()
    {
        return scriptable.danceAnimatorController;
    }

    public Sprite GetFallinSprite()
    {
        return scriptable.fallingSprite;
    }

    /// <summary>
    /// The returned promise resolves only after ActivateProduct succeeds and Activate has updated
    /// the scene and the manager's selection; a failed activation rejects it.
    /// </summary>
    public IPromise<bool> Select()
    {
        Promise<bool> prm = new Promise<bool>();

        WaitForInit(() => {
            ShopController.ActivateProduct(product)
                .ThenInMainThread((p) => {
                    Activate(() => {
                        GameManager.Instance.shopManager.SetSelected(this);
                        prm.Resolve( true);
                    });
                                 
                })
                .CatchInMainThread(err => {
                    Debug.LogError("Skin select error: " + err );
                    prm.Reject(err);
                });
        });

        return prm;
    }

    public void Activate(Action a = null)
    {
        WaitForInit(() => {

            // The animators and the preview are applied before the callback, which records the
            // selection in Select; UpdateShopUI runs last so the cells see the new selection.
            GameManager.Instance.shopManager.endGameAnimator.runtimeAnimatorController = GetFinishAnimatorController();
            GameManager.Instance.shopManager.Preview(this);
            // When no PlayerController is in the scene, only the player animator step is skipped.
            PlayerController p = GameObject.FindObjectOfType<PlayerController>();
            if (p != null)
                p.GetComponent<Animator>().runtimeAnimatorController = GetAnimatorController();
            
            if(a != null) a();

            GameManager.Instance.shopManager.UpdateShopUI();
        });
    }

    /// <summary>
    /// After the first load, the cached sprite is returned at once; calls made before it arrives
    /// each start their own download.
    /// </summary>
    public IPromise<Sprite> GetImage()
    {
        if(img != null) {
            return Promise<Sprite>.Resolved(img);
        }

        Promise<Sprite> prm = new Promise<Sprite>();

        Media.GetSprite(product.IconURL)
            .ThenInMainThread((s) => {
                img = s;
                prm.Resolve(s);
            })
            .CatchInMainThread((err) => {
                prm.Reject(err);
            });

        return prm;
    }

    public string GetDescription()
    {
        if(achievement == null) {
            return string.Empty;
        }
        return achievement.Description;
    }

    public int GetThreshold()
    {
        if(achievement == null) {
            return -1;
        }
        return achievement.ThresholdValue;
    }

    public int GetRemainingThreshold()
    {
        if(achievement == null) {
            return -1;
        }
        // Views left are the threshold minus the user value, e.g. 5 and 2 give 3; -1 means there
        // is no achievement.
        return achievement.ThresholdValue - achievement.Achievement.UserValue;
    }

    public IPromise<AchievementReward> MarkRewardedWatched()
    {
        // Skins without an achievement, or tied to the "levels" achievement, reject here, so only
        // ad skins advance.
        if(achievement == null || achievement.Achievement == null || achievement.Achievement.Id == "levels") {
            return Promise<AchievementReward>.Rejected(new Exception("Not a rewarded skin"));
        }
        // Adds 1 to the user value and claims, using the product id when the achievement id is
        // null.
        return AchievementsController.IncrementUserValueAndClaim(achievement.Achievement.Id ?? product.ProductId, 1);
            
    }


    // Promise helpers
    private void WaitForInit(Action a)
    {
        GameManager.Instance.StartCoroutine(SubWaitForInit(a));
    }

    /// <summary>
    /// Polls once per frame; achievementFetched is not waited for, so achievement may still be null
    /// when the action runs.
    /// </summary>
    private IEnumerator SubWaitForInit(Action a)
    {
        while (product == null || scriptable == null)
        {
            yield return null;
        }

        a();
    }

    // Fetch the skin scriptable from the product's android asset bundle
    private void SetScriptable()
    {
        // The bundle key is the product id plus "_android", and the asset path inside the bundle
        // is also built from the product id.
        string assetKey = product.ProductId;
        assetKey += "_android";



        ShopProductAsset asset = product.Assets[assetKey];

        asset
            .GetAssetBundle()
            .ThenInMainThread(_asset => {

                scriptable = _asset.LoadAsset<PlayerSkinScriptable>("assets/prefabs/players/scriptableskins/" + product.ProductId + ".asset");

                if(scriptable == null) {
                    Debug.LogError("Missing sciptable for: " + product.ProductId);
                }
            })
            .CatchInMainThread(err => {
                Debug.LogError("Error fetching asset bungle for " + product.ProductId + ": " + err.Message);
            });
    }

    public int CompareTo(Skin other)
    {
        // Ascending product Order; List.Sort in FillShop relies on this.
        return product.Order.CompareTo(other.product.Order);
    }

    public SkinType GetType()
    {
        if(achievement == null) {
            // Before the achievement arrives, Order decides the type, e.g. 150 gives Levels and
            // 250 gives Rewarded; afterwards a product Level of 0 means Levels.
            if(product.Order < 200) // First skins are levels skins
                return SkinType.Levels; 
                
            return SkinType.Rewarded;
        }else{
            return product.Level == 0 ? SkinType.Levels : SkinType.Rewarded;
        }
    }
    
}
