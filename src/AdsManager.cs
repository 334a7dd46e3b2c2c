/*
 * Decides what to show after a game ends: a rating popup, an interstitial or nothing, chosen from
 * a per-game table and a startup delay. It also shows rewarded ads, and sells and restores the
 * ad-removal purchase. Buying is set up only while the purchase is missing. Once the purchase
 * exists, a cached flag turns off every ad path and removes the purchase buttons. Results come
 * back as promises on the main thread, and analytics are sent only for ads that were actually
 * shown.
 */
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.EventListener;
using RSG;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using AlreNor.Services.DevTools;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.ExternalServices.IAP;
using AlreNor.Services.MetaGame.Rating;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.Security;
using AlreNor.Tools.Extensions;
using UnityEngine.SceneManagement;

public class AdsManager : MonoBehaviour
{
    [Header("GDPR")]
    public GDPRPopup gdprPopup;

    [Header("Display according to games played")] 
    public DisplayType[] displays;
    /// <summary>
    /// In seconds since app start. Until this much time has passed, both interstitial paths return
    /// false.
    /// </summary>
    public int minDelayBetweenInterstials = 10;
    public int maxDelayBetweenInterstials = 30;
    public int nbGamesBetweenInterstitials = 3;
    
    [Header("Rate Popup")]
    public string rateTitle = "Like Stickman Hook?";
    public string rateMessage = "Please take a second to rate the app on the store!";
    /// <summary>
    /// Used as a level interval. With 10, the popup shows at levels 20, 30, 40 and so on, but not
    /// at 10.
    /// </summary>
    public int nbOfGamesToShowRate = 10;

    public bool adOnFirstGame = false;

    private static string noAdsKey = "DidBuyNoAds";
    public static string noAdsBundle = "com.tortaro.grap1.no.ads";
    private static string numberOfGamesFinishedKey = "nubmerOfGamesFinishedKey";
    public bool hasNoAds { get; private set; }
    public GameObject[] noAdsButtons;
    public static string noAdsPrice = "$2.99";

    // Use this for initialization
    void Start()
    {
        AdsCenter.Init(minDelayBetweenInterstials, maxDelayBetweenInterstials, nbGamesBetweenInterstitials, adOnFirstGame);
        AdsCenter.Instance.ShowGDPRPopUp(false);

        // The cached flag decides at startup whether the store is set up at all.
        hasNoAds = DataCache.GetValue(noAdsKey, false);
        RatingPopUp.Init();

        if (hasNoAds == false)
        {
            InitInAp();
            // Listens for purchase notifications, so a purchase finished outside buyNoAds, such as
            // a restore, still turns ads off. The listener ends when this object is destroyed.
            EventListenerCenter.Default.SubscribeUntilDestroy<Product>(IAPManager.ProductPurchasedNotification,
                gameObject, (Product product) =>
                {
                    if(product.definition.id == noAdsBundle)
                        ActivateNoAds();
                });
        }
        else
        { 
            // Reapplies the UI side of the purchase, such as removing the buttons, on every
            // launch.
            ActivateNoAds();
        }
    }

    /// <summary>
    /// Registers only the one non-consumable product with the store.
    /// </summary>
    private IPromise<ConfigurationBuilder> InitInAp()
    {
        var productPayouts = new List<IAPProduct>();
        productPayouts.Add(new IAPProduct(noAdsBundle, ProductType.NonConsumable));
        return IAPManager.Init(productPayouts);
    }

    public IPromise<bool> ShowEndGameDisplay()
    {
        // Returning early here also skips the game counter below, so games played in the first
        // seconds do not advance the display table.
        if (hasNoAds || Time.realtimeSinceStartup < minDelayBetweenInterstials)
        {
            return Promise<bool>.Resolved(false);
        }

        var nb = (int)DataCache.GetValue(numberOfGamesFinishedKey, 0);

        // The table is read with the count before this game. For example, with 3 entries, games 0
        // to 2 use the table and every later game gets an interstitial.
        var disp = GetDisplayType(nb);
        // The count is saved before the display runs, so it advances even when the result is None
        // or the ad fails.
        DataCache.CacheValue(numberOfGamesFinishedKey, nb + 1);
        
        Promise<bool> prm = new Promise<bool>();
        
        // Ad errors resolve to false rather than reject, so callers of the end-game flow never see
        // a rejection from the ad.
        Action displayInterstitial = delegate()
        {
            AdsCenter.Instance.DisplayEndGameInterstitial().ThenInMainThread(shown =>
            {
                prm.Resolve(shown);
                if (shown)
                {
                    AnalyticsCenter.PrintAds(AdsCenter.ADS_TYPE.Interstitial, "EndGame");
                }
            }).Catch(err => { prm.Resolve(false);});
        };
        
        
        if (disp == DisplayType.None)
        {
            return Promise<bool>.Resolved(false);
        }
        else
        {
            if (disp == DisplayType.PopupRate)
            {
                // The rating popup is forced here, so the level-interval check in ShowRatePopup
                // does not apply.
                ShowRatePopup(shown =>
                {
                    prm.Resolve(shown);
                }, true);
            }
            else if(disp == DisplayType.PopupNoAds)
            {
                displayInterstitial();
            }
            else
                displayInterstitial();
        }
        return prm;
    }
    
    public IPromise<bool> ShowInterstitial()
    {
        // Checks readiness up front. Unlike the end-game path, a failure from the ad call is
        // passed on as a rejection.
        if (hasNoAds || !AdsCenter.IsInitialized || !AdsCenter.Instance.IsInterstitialReady || Time.realtimeSinceStartup < minDelayBetweenInterstials)
        {
            return Promise<bool>.Resolved(false);           
        }

        Promise<bool> prm = new Promise<bool>();
        AdsCenter.Instance.DisplayInterstitial().ThenInMainThread(shown =>
        {
            prm.Resolve(shown); 
            if (shown)
            {
                AnalyticsCenter.PrintAds(AdsCenter.ADS_TYPE.Interstitial, "Death");
            }
        }).CatchInMainThread(err =>
        {
            prm.Reject(err);
        });   

        return prm;
    }

    /// <summary>
    /// Calls back with true about 1.5 seconds after the popup reports a state, and with false on
    /// error. If the level check fails, it returns without calling back at all.
    /// </summary>
    public void ShowRatePopup(Action<bool> a = null, bool force = false)
    {
        int currentLvl = GameManager.Instance.levelManager.currentLevel;
        if (!force)
        {
            if (currentLvl <= nbOfGamesToShowRate || currentLvl % nbOfGamesToShowRate != 0)
            {
                return;
            }
        }
        
        RatingPopUp.ShowRatePopUp(rateTitle,rateMessage).ThenInMainThread(state =>
        {
            GameManager.Instance.analyticsManager.ShowRatePopup();
            Sequence.Create().AddDelay(1.5f).AddAction(() =>
            {
                if(a != null)
                    a(true);
            }).Run();
        }).Catch((err) =>
        {
            if(a != null)
                a(false);
        });
    }

    public IPromise<bool> StartRewarded()
    {
        Promise<bool> prm = new Promise<bool>();
        AdsCenter.Instance.DisplayRewarded().ThenInMainThread(token =>
        {
            // A non-null token counts as a reward earned. A null token resolves to false.
            prm.Resolve(token != null);
            if (token != null)
            {
                AnalyticsCenter.PrintAds(AdsCenter.ADS_TYPE.Rewarded, "Skip");
            }
        }).Catch(err =>
        {
            prm.Reject(err);
        });
        return prm;
    }

    public void RestorePurchasesNoPromise()
    {
        // Drops the returned promise, so it can be wired to a UI button.
        RestorePurchases();
    }

    public IPromise<bool> RestorePurchases()
    {
        return IAPManager.Instance.RestorePurchases();
    }

    /// <summary>
    /// Resolves false if ads are already removed. Otherwise it starts the store first when needed,
    /// then buys the product. Turning ads off, resolving true and sending analytics happen only on
    /// a Complete result.
    /// </summary>
    public IPromise<bool> buyNoAds()
    {
        if (hasNoAds)
        {
            return Promise<bool>.Resolved(false);             
        }
        Promise<bool> prm = new Promise<bool>();

        Action performAction = delegate()
        {
            IAPManager.Instance.BuyProductID(noAdsBundle).ThenInMainThread(result =>
            {
                if(result == PurchaseProcessingResult.Complete)
                {
                    ActivateNoAds();
                    prm.Resolve(true);

                    GameManager.Instance.analyticsManager.BuyNoAds();
                }
                else
                {
                    prm.Resolve(false);
                }
            }).Catch(e => 
            {
                prm.Reject(e);
            });
        }; 
        

        
        // The store may not be set up yet, for example if the cached flag was set during this
        // session after Start skipped the setup.
        if(IAPManager.Instance == null || !IAPManager.Instance.IsInitialized())
        {
            InitInAp().ThenInMainThread(c =>
            {
                performAction.Invoke();
            }).CatchInMainThread(e =>
            {
                prm.Reject(e);
            });
        }
        else
        {
            performAction.Invoke();
        }

        return prm;
    }

    public void buyNoAdsNoPromise()
    {
        // Destroyed or null buttons are skipped, so only live buttons get locked.
        List<Button> buttons = new List<Button>();

        foreach (var button in noAdsButtons)
        {
            if(button == null || Extensions.IsDestroyed(button))
                continue;
            buttons.Add(button.GetComponent<Button>());
        }

        foreach (var b in buttons)
        {
            // Locks the buttons during the purchase so it cannot be started twice. They are
            // unlocked again on false or on error.
            b.interactable = false;
        }

        buyNoAds().ThenInMainThread(bought =>
        {
            if(!bought)
                foreach (var b in buttons)
                {
                    b.interactable = true;
                }
        }).CatchInMainThread(err =>
        {
            foreach (var b in buttons)
            {
                b.interactable = true;
            }
        });
    }

    /// <summary>
    /// Saves the flag first, so the purchase still holds if the UI steps below fail.
    /// </summary>
    private void ActivateNoAds()
    {
        DataCache.CacheValue(noAdsKey, true);
        hasNoAds = true;


        // Destroys the purchase buttons, so buyNoAdsNoPromise skips them from then on.
        foreach (var b in noAdsButtons)
        {
            if(b != null && Extensions.IsDestroyed(b) == false)
                GameObject.Destroy(b);
        }

        // If the end-game screen is already open, it is switched at once to the layout without
        // cross-promotion.
        if (GameManager.Instance.uiManager.endGameCanvas.activeInHierarchy)
        {
            GameManager.Instance.uiManager.crossPromoObj.SetActive(false);
            GameManager.Instance.uiManager.middlePlayButton.SetActive(true);
            GameManager.Instance.uiManager.rightPlayButton.SetActive(false);
            GameManager.Instance.uiManager.shopButton.SetActive(false);
            GameManager.Instance.uiManager.shopButtonNoCrossPromo.SetActive(true);
        }
    }

    DisplayType GetDisplayType(int nbGames)
    {
        // Any count outside the table, including negatives, falls back to an interstitial.
        if (nbGames >= displays.Length || nbGames < 0)
            return DisplayType.Interstitial;

        return displays[nbGames];
    }

    public void ShowGDPRPopup()
    {
        AdsCenter.Instance.ShowGDPRPopUp(true);
    }
}
