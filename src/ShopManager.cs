/*
 * Loads the "skins" shop category, wraps each product in a Skin, and keeps the skin list, the
 * selected skin and the previewed skin for the shop screen. Init fetches the category, then
 * UpdateSkins builds the list and asks for the currently activated product. It selects that
 * product, or falls back to "basic", and only then runs the caller's callback. FillShop must run
 * after that callback has set skins, since it creates one cell per skin exactly once; UpdateShopUI
 * later refreshes those cells and the owned count. Selection goes through Skin.Select, which calls
 * back into SetSelected and Preview, and WatchRewarded ties a watched ad to unlocking the
 * previewed skin.
 */
using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.GameTools.FeedbackHaptic;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;
using RSG;
using Sirenix.Serialization;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopManager : MonoBehaviour
{
    // PROP
    [Header("Refs")]
    public Animator shopAnimator;
    public Animator endGameAnimator;
    public PlayerCell playerCellPrefab;
    public Transform levelPlayerCellHolder;
    public Transform rewardedPlayerCellHolder;
    public TextMeshProUGUI nbUnlockedText;

    [Header("Title")]
    public Text titleText;
    /// <summary>
    /// One title per shop page; OnPageChange clamps the page index to the last entry.
    /// </summary>
    public string[] titleTextValues;

    [Header("MISC")]
    public TextMeshProUGUI descriptionText;
    public GameObject watchAdButton;

    // // DATA
    public ShopCatalogue catalogue { get; private set; }
    public ShopCategory category { get; private set; }
    public List<Skin> skins { get; private set; }
    public Skin selected { get; private set; }
    public Skin previewSkin { get; private set; }

    // PRIVATE VARIABLES
    private bool filled;

    // METHODS

    // GETTERS AND SETTERS

    public void Init(Action a = null)
    {
        // The callback is passed on to UpdateSkins, so it runs only after skins is assigned and a
        // selection is requested, not when the category arrives; skins stays null until then.
        ShopController.GetCategory("skins")
            .ThenInMainThread((ShopCategory shopCategory) => {
                    category = shopCategory;
                    UpdateSkins(a);
            });

    }
    

    /// <summary>
    /// Linear search by ProductId that returns null when nothing matches; skins must already be
    /// assigned, since iterating a null list throws.
    /// </summary>
    public Skin GetSkinWithId(string id)
    {
        foreach (Skin skin in skins)
        {
            if(skin.product.ProductId == id) {
                return skin;
            }
        }
        return null;
    }

    public IPromise<bool> SelectSkinWithId(string str)
    {
        Skin skin = GetSkinWithId(str);
        if(skin != null)
            return SelectSkin(skin);
        
        // Resolves false without touching the shop when no skin has that id, so callers can chain
        // on the result without checking.
        return Promise<bool>.Resolved(false);
    }

    public IPromise<bool> SelectSkin(ShopProduct p)
    {
        Skin skin = GetSkinWithId(p.ProductId);
        if(skin != null)
            return SelectSkin(skin);
        
        return Promise<bool>.Resolved(false);
    }

    public IPromise<bool> SelectSkin(Skin s)
    {
        // Skin.Select activates the product, applies it through Activate, records it through
        // SetSelected and then resolves true.
        return s.Select();
    }
    
    public void SetSelected(Skin s)
    {
        // Only a different product id counts as a new selection, so re-selecting the current skin
        // sends no analytics event.
        if(s != null && (selected == null || s.product.ProductId != selected.product.ProductId)) {
            GameManager.Instance.analyticsManager.SendSelect(s.product);
            selected = s;
        }
    }

    public void FillShop()
    {
        if (filled) return;

        // Sort uses Skin.CompareTo, which orders by ascending product Order, so cells appear in
        // catalogue order within each holder.
        skins.Sort();
        foreach (Skin skin in skins)
        {
            // Level skins go under the level holder and all others under the rewarded holder;
            // GetType depends on whether the skin's achievement has arrived yet.
            PlayerCell cell = Instantiate(playerCellPrefab, Vector3.zero, Quaternion.identity, skin.GetType() == SkinType.Levels ? levelPlayerCellHolder : rewardedPlayerCellHolder);
            // Pushes each new cell after any children the holder already has.
            cell.transform.SetSiblingIndex(999);
            cell.skin = skin;
            skin.cell = cell;

            cell.UpdateUI();
        }

        filled = true;
    }

    public void UpdateShopUI()
    {
        int nbUnlocked = 0;

        foreach (var skin in skins)
        {
            // The count covers owned products against all skins; for example, 3 owned out of 12
            // shows "3/12".
            if(skin.product.IsOwned) {
                nbUnlocked++;
            }
            if (skin != null && skin.cell != null)
            {
                skin.cell.UpdateUI();
            }
        }

        nbUnlockedText.text = nbUnlocked + "/" + skins.Count;
    }




    public bool IsReady()
    {
        // The shop counts as ready only when skins exist, one is selected, and every skin has its
        // product, its scriptable and a finished achievement lookup; SplashManager polls this.
        if (skins == null || skins.Count <= 0 || selected == null) return false;

        foreach (var skin in skins)
        {
            if (!skin.IsReady()) return false;
        }

        return true;
    }




    private void UpdateSkins(Action a = null)
    {
        // The new list is built here but assigned to skins only once the activated-product lookup
        // finishes, on either success or failure.
        List<Skin> updatedSkins = new List<Skin> ();
        foreach(ShopProduct p in category.Products.Values) {
            updatedSkins.Add(new Skin(p));
        }

        ShopController.GetCategoryActivated("skins")
            .ThenInMainThread((ShopProduct product) => {
                skins = updatedSkins;
                
                // When no product is activated, the basic skin becomes the selection.
                if(product == null) {
                    SelectDefault();
                }else{
                    SelectSkin(product);
                }

                if( a != null) {
                    a();
                }
            })
            .CatchInMainThread((err) => {
                // On error the skins are still published and the basic skin selected, so the
                // callback runs on both paths.
                skins = updatedSkins;
                SelectDefault();
                if( a != null) {
                    a();
                }
            });
    }

    public void Preview(Skin s)
    {
        GameManager.Instance.shopManager.descriptionText.text = s.GetDescription();
        GameManager.Instance.shopManager.shopAnimator.runtimeAnimatorController = s.GetFinishAnimatorController();
        // The watch-ad button shows only for unowned rewarded skins, and it is toggled only when
        // its state differs.
        var adUnlock = !s.product.IsOwned && s.GetType() == SkinType.Rewarded;
        if(watchAdButton.activeSelf != adUnlock ) {
            watchAdButton.SetActive(adUnlock);
        }
        // WatchRewarded acts on this skin.
        previewSkin = s;
    }

    public void WatchRewarded()
    {
        if(previewSkin == null || previewSkin.product.IsOwned || previewSkin.GetType() != SkinType.Rewarded) return;
        
        // Captured now because previewSkin can change while the ad plays.
        Skin skin = previewSkin;

        // The blocker stops shop scrolling while the ad runs; every outcome below turns it off
        // again.
        GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(true);
        GameManager.Instance.adsManager.StartRewarded()
            .ThenInMainThread((b) => {
                GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(false);

                // A false result leaves unlock progress unchanged and plays the failure haptic.
                if (b)
                {
                    skin.MarkRewardedWatched()
                        .ThenInMainThread(r => {
                            // A reward with products means the threshold was reached, so the first
                            // product is unlocked, selected and the UI refreshed; otherwise the
                            // cell shows the views left, e.g. threshold 3 with user value 1 shows
                            // "2".
                            if(r != null && r.Products != null && r.Products.Count > 0) {
                                GameManager.Instance.analyticsManager.SendUnlock(r.Products[0]);
                                SelectSkin(r.Products[0])               // Select new skin
                                    .ThenInMainThread(ok => {
                                        UpdateShopUI();                 // Refresh ui
                                    });
                            }else{
                                skin.cell.adUnlockText.text = skin.GetRemainingThreshold().ToString();
                            }
                        })
                        .CatchInMainThread(err => {
                            Debug.LogError(err);
                            skin.cell.adUnlockText.text = skin.GetRemainingThreshold().ToString();
                        });
                }
                else
                    FeedbackHapticHandler.Trigger(FeedbackHapticType.Failure);

            })
            .CatchInMainThread((err) => {
                GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(false);
                Debug.LogError(err);
                FeedbackHapticHandler.Trigger(FeedbackHapticType.Failure);
            });
    }




    private void SelectDefault()
    {
        // Unlocks "basic" first so it is owned before selection; SelectSkinWithId resolves false
        // if skins has no "basic" entry.
        ShopController.UnlockShopProduct("skins", "basic")
            .ThenInMainThread((product) => {
                SelectSkinWithId("basic");
            });
    }

    public void OnPageChange(int page)
    {
        // With three titles, page 5 shows index 2, the last title.
        titleText.text = titleTextValues[Mathf.Min(titleTextValues.Length - 1, page)];
    }
}
