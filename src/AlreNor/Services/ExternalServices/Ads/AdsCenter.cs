/*
 * Gates, loads and displays interstitial, rewarded and banner ads through an IAdsProvider, which
 * the private constructor takes from MoPubProvider.Instance, so that component must already exist
 * when Init builds the singleton. Every provider call is chained behind WaitUntilIntialized, which
 * polls until the provider reports its SDK ready, and construction starts the consent flow through
 * ShowGDPRPopUp. Interstitial pacing combines a minimum and maximum delay since the last shown ad
 * with a count of finished games kept in DataCache, and MarkVideoAdsShown resets both after any
 * shown ad. Display calls can cover a slow load with a loading screen raced against TimeOutSecond,
 * and each ad type's load calls share one ExponentialBackOff.
 */
using System;
using System.Collections;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.Security;
using AlreNor.Tools.Class;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Ads
{
    
    public class AdsCenter
    {
        /// <summary>
        /// Notification keys that MoPubProvider's SDK event handlers pass to
        /// EventListenerCenter.Default.SetValueAndForceNotify, always with the value true, one key
        /// per rewarded-video event.
        /// </summary>
        public static string Notif_Rewarded_Started = "Notif_Rewarded_Started";
        public static string Notif_Rewarded_Loaded = "Notif_Rewarded_Loaded";
        public static string Notif_Rewarded_LoadFailed = "Notif_Rewarded_LoadFailed";
        public static string Notif_Rewarded_Clicked = "Notif_Rewarded_Clicked";
        public static string Notif_Rewarded_Error = "Notif_Rewarded_Error";
        public static string Notif_Rewarded_Reward = "Notif_Rewarded_Reward";
        public static string Notif_Rewarded_Closed = "Notif_Rewarded_Closed";
        public static string Notif_Rewarded_LeavingApp = "Notif_Rewarded_LeavingApp";

        /// <summary>
        /// Interstitial counterparts of the keys above; Started is sent when the SDK reports the ad
        /// shown and Closed when it reports it dismissed.
        /// </summary>
        public static string Notif_Interstitial_Started = "Notif_Interstitial_Started";
        public static string Notif_Interstitial_LoadFailed = "Notif_Interstitial_LoadFailed";
        public static string Notif_Interstitial_Loaded = "Notif_Interstitial_Loaded";
        public static string Notif_Interstitial_Clicked = "Notif_Interstitial_Clicked";
        public static string Notif_Interstitial_Closed = "Notif_Interstitial_Closed";

        public enum ADS_TYPE
        {
            Banner,
            Interstitial,
            Rewarded,
        }
        
        /// <summary>
        /// Placement names; the enum overloads pass location.ToString(), so analytics receive the
        /// member name, for example END_GAMES.
        /// </summary>
        public enum AdsLocation
        {
            END_GAMES,
            STAGE,
            INFINITE,
            SHOP,
            SKIN,
        }

        /// <summary>
        /// Seconds that DisplayInterstitial and DisplayRewarded wait for a load behind the loading
        /// screen before rejecting with TimeoutException; as a public static it applies to every
        /// display started after it is changed.
        /// </summary>
        public static int TimeOutSecond = 10;

        /// <summary>
        /// Set once by Init; IsInitialized only reports that this object exists, not that the ad
        /// SDK is ready, which WaitUntilIntialized checks separately.
        /// </summary>
        public static AdsCenter Instance { get; private set; }
        public static bool IsInitialized => Instance != null;
        
        /// <summary>
        /// Pacing bounds in seconds of Time.unscaledTime: inside the minimum no interstitial is
        /// allowed, past the maximum one is due whatever the game count.
        /// </summary>
        private float _minDelayBetweenInterstitial;
        private float _maxDelayBetweenInterstitial;
        private int _nbGamesBetweenInterstitial;

        /// <summary>
        /// DataCache key under which SetNbGamesCount stores the number of games ended since the
        /// last shown ad; the constructor reads it back with a default of 0.
        /// </summary>
        private const string NbGamesCountKey = "MJNbGamesSinceLastInterstitial";
        private int _nbGamesCount;

        /// <summary>
        /// Time.unscaledTime of the last shown ad, so changes to Time.timeScale do not stretch or
        /// shrink the delays.
        /// </summary>
        private float _lastTimeInterstitial;

        // GDPRPopup
        private static GDPRPopup GDPRPopup;
        /// <summary>
        /// Optional custom consent popup prefab and the parent it is instantiated under;
        /// ShowGDPRPopUp uses the provider's own dialog unless both are set.
        /// </summary>
        private static Transform GDPRCanvas;

        // Loading Screen Management
        private static GameObject _loadingScreen;
        /// <summary>
        /// _loadingScreen is the template set by SetLoadingScreen and _activeLoadingScreen its
        /// single live copy; with no template the display methods skip the loading wait and timeout
        /// entirely.
        /// </summary>
        private static Transform _loadingScreenParent;
        private static GameObject _activeLoadingScreen;
        
        // Exponential Back Off
        private ExponentialBackOff _interLoadBackOff;
        /// <summary>
        /// One back-off per ad type, created lazily by the first load call of that type.
        /// </summary>
        private ExponentialBackOff _rewardedLoadBackOff;
        
        // Provider to access the ads;
        private IAdsProvider _provider;
        /// <summary>
        /// Caches the first successful WaitUntilIntialized poll so later waits resolve immediately.
        /// </summary>
        private bool _isProviderInitialized;

        // Promise for GDPR
        private Promise<bool> _gdprPromise;
        
        /// <summary>
        /// enableFirstAds backdates the last ad by the maximum delay: with max 30, at unscaledTime
        /// 0.5 the elapsed time reads 30.5, which exceeds 30, so the first game end already
        /// qualifies by time; otherwise the first interstitial waits for 30 seconds or the game
        /// count.
        /// </summary>
        private AdsCenter(float minDelayBetweenInterstitial, float maxDelayBetweenInterstitial, int nbGamesBetweenInterstitial,
                        bool enableFirstAds = false, string appleId = null, string androidId = null)
        {
            _minDelayBetweenInterstitial = minDelayBetweenInterstitial;
            _maxDelayBetweenInterstitial = maxDelayBetweenInterstitial;
            _lastTimeInterstitial = enableFirstAds ? -maxDelayBetweenInterstitial : 0;
            _nbGamesBetweenInterstitial = nbGamesBetweenInterstitial;
            _nbGamesCount = DataCache.GetValue(NbGamesCountKey, 0);


            // If no provider is found, ShouldPlayInterstitial returns false, load calls throw
            // ProviderNotSetupException, HideBanner does nothing and awaited calls reject through
            // WaitUntilIntialized.
            _provider = MoPubProvider.Instance;

            if (_provider != null)
            {
                _provider.Init(appleId, androidId);
                // The consent popup itself only appears once the SDK reports initialized.
                ShowGDPRPopUp();
            }
            else
            {
                Debug.LogError("DON'T FORGET TO DEFINE A GAME OBJECT WITH THE MoPubProvider COMPONENT");
            }
        }

        /// <summary>
        /// Creates the singleton on the first call only; later calls are ignored even with
        /// different arguments, so pacing changes after start must go through the setter methods.
        /// </summary>
        public static void Init(float minDelayBetweenInterstitial = 0, float maxDelayBetweenInterstitial = 30,
                    int nbGamesBetweenInterstitial = 3, bool enableFirstAds = false, string appleId = null,
                    string androidId = null)
        {
            if (Instance != null) return;
            
            Instance = new AdsCenter(minDelayBetweenInterstitial, maxDelayBetweenInterstitial, nbGamesBetweenInterstitial,
                enableFirstAds, appleId, androidId);
        }

        public static void SetCustomGDPR(GDPRPopup popUp, Transform canvasPopUp)
        {
            GDPRPopup = popUp;
            GDPRCanvas = canvasPopUp;
        }
        
        public static void SetLoadingScreen(GameObject loadingScreen, Transform parentCanvas)
        {
            _loadingScreen = loadingScreen;
            _loadingScreenParent = parentCanvas;
        }

        /// <summary>
        /// Instantiates one copy of the template under its parent; returns null when a copy is
        /// already active, and also when no template was set.
        /// </summary>
        public GameObject ShowLoadingScreen()
        {
            if (_activeLoadingScreen != null) return null;
            
            if (_loadingScreen != null)
            {
                _activeLoadingScreen = GameObject.Instantiate(_loadingScreen, _loadingScreenParent);
                _activeLoadingScreen.SetActive(true);
            }
            return _activeLoadingScreen;
        }

        /// <summary>
        /// Both display paths call this once the ad is ready or the load settles, and the timeout
        /// action calls it as well.
        /// </summary>
        public void DestroyLoadingScreen()
        {
            if (_activeLoadingScreen != null)
            {
                GameObject.Destroy(_activeLoadingScreen);
            }
        }

        public void MarkVideoAdsShown(ADS_TYPE type ,AdsLocation location)
        {
            MarkVideoAdsShown(type, location.ToString());
        }
        
        /// <summary>
        /// Records any shown ad: reports it to analytics, resets the persisted game count to 0 and
        /// restarts the delay from now, so a rewarded video also postpones the next interstitial.
        /// </summary>
        public void MarkVideoAdsShown(ADS_TYPE type ,string location = null)
        {
            AnalyticsCenter.AdsShown(type, location);
            SetNbGamesCount(0);
            _lastTimeInterstitial = Time.unscaledTime;
        }

        public bool IsInterstitialReady => _provider != null && _provider.IsInterstitialReady;
        
        public void SetMinDelayBetweenInterstitial(float newDelay)
        {
            _minDelayBetweenInterstitial = newDelay;
        }

        public void SetMaxDelayBetweenInterstitial(float newDelay)
        {
            _maxDelayBetweenInterstitial = newDelay;
        }

        public void SetNbOfGamesBetweenInterstitial(int count)
        {
            _nbGamesBetweenInterstitial = count;
        }

        /// <summary>
        /// Reads pacing state without changing it: false with no provider or inside the minimum
        /// delay, otherwise true when the maximum delay has passed or the game about to be counted
        /// reaches the threshold. Example with min 0, max 30, threshold 3, last ad at 10 s, now 25
        /// s and count 2: 15 is not above 30, but 2 + 1 &gt;= 3, so it returns true.
        /// </summary>
        public bool ShouldPlayInterstitial()
        {
            if (_provider == null) return false;

            if (Time.unscaledTime - _lastTimeInterstitial < _minDelayBetweenInterstitial) return false;
            
            bool result = Time.unscaledTime - _lastTimeInterstitial > _maxDelayBetweenInterstitial  ||
                          _nbGamesCount + 1 >= _nbGamesBetweenInterstitial;

            // A due interstitial that is not loaded is reported as a no-fill, but the result stays
            // true so the caller still attempts a display, which can load it.
            if (result && !_provider.IsInterstitialReady)
            {
                AnalyticsCenter.NoFillInterstitialAds();
            }
            
            return result;
        }

        /// <summary>
        /// Call once per finished game. The decision is taken before the count is incremented and
        /// the +1 in ShouldPlayInterstitial counts this game, so with threshold 3 and count 0 after
        /// an ad the third call qualifies. If no ad ends up shown the count keeps growing and the
        /// next game end qualifies again.
        /// </summary>
        public IPromise<bool> DisplayEndGameInterstitial()
        {
            bool shouldPlayInter = ShouldPlayInterstitial();
            SetNbGamesCount(_nbGamesCount + 1);

            if (shouldPlayInter)
            {
                return DisplayInterstitial(AdsLocation.END_GAMES);
            }

            return Promise<bool>.Resolved(false);
        }
        
        public IPromise<bool> LoadInterstitial()
        {
            return LoadInterstitial(false);
        }
        
        /// <summary>
        /// exponentialBackOff is true only for calls made by the back-off's own callback; a call
        /// from outside resets the existing back-off, while retries leave its state alone.
        /// </summary>
        private IPromise<bool> LoadInterstitial(bool exponentialBackOff)
        {
            if(_provider == null) throw new ProviderNotSetupException();

            if (_interLoadBackOff == null)
            {
                _interLoadBackOff = new ExponentialBackOff(() => LoadInterstitial(true));
            }
            else if(!exponentialBackOff)
            {
                _interLoadBackOff.Reset();
            }
            
            // The provider request waits for SDK initialization; each outcome is reported to the
            // back-off through Succeded or Failed and the loaded flag is passed through unchanged.
            return WaitUntilIntialized().ThenInMainThread(() => _provider.LoadInterstitial().Then(loaded => {
                if (loaded)
                {
                    _interLoadBackOff?.Succeded();
                }
                else
                {
                    _interLoadBackOff?.Failed();
                }
                return loaded;
            }));
        }

        public IPromise<bool> DisplayInterstitial(AdsLocation location)
        {
            return DisplayInterstitial(location.ToString());
        }
        
        /// <summary>
        /// The loading screen is shown first so it also covers the wait for SDK initialization; an
        /// ad that is already loaded is displayed at once. Without a loading-screen template the
        /// call only triggers a load and resolves false, leaving the ad for a later call.
        /// </summary>
        public IPromise<bool> DisplayInterstitial(string location = null)
        {
            ShowLoadingScreen();
            return WaitUntilIntialized().Then(() => {
                if (_provider.IsInterstitialReady)
                {
                    DestroyLoadingScreen();
                    AnalyticsCenter.SendInterstitialPrint(location);
                    return _provider.DisplayInterstitial();
                }
                if (_loadingScreen == null)
                {
                    LoadInterstitial();
                    return Promise<bool>.Resolved(false);
                }
                // Otherwise the load races a TimeOutSecond timer over the same result promise;
                // every settle is guarded by a Pending check, so whichever finishes first wins. If
                // the timer wins the returned promise rejects, the final step is skipped, and a
                // load completing later does not display the ad.
                Promise<bool> result = new Promise<bool>();
                Sequence timeoutSequence = Sequence.Create()
                    .AddDelay(TimeOutSecond)
                    .AddAction(() => {
                        if (result.CurState == PromiseState.Pending)
                        {
                            AnalyticsCenter.NoFillInterstitialAds();
                            result.Reject(new TimeoutException());
                            DestroyLoadingScreen();
                        }
                    });
                LoadInterstitial().Then(loaded => {
                    // Stopping the timer first keeps it from firing after the load has already
                    // settled the result.
                    timeoutSequence.StopNow();
                    DestroyLoadingScreen();
                    if (loaded && result.CurState == PromiseState.Pending)
                    {
                        AnalyticsCenter.SendInterstitialPrint(location);
                        
                        return _provider.DisplayInterstitial().Then(shown => {
                            if (result.CurState == PromiseState.Pending)
                            {
                                result.Resolve(shown);
                            }
                            return shown;
                        });
                    }
                    if (result.CurState == PromiseState.Pending)
                    {
                        result.Resolve(false);
                    }
                    return Promise<bool>.Resolved(false);
                });
                timeoutSequence.Run();
                return result;
            }).Then(shown => {
                if (shown)
                {
                    MarkVideoAdsShown(ADS_TYPE.Interstitial, location);
                }
                return shown;
            });
        }

        public bool IsRewardedReady => _provider != null && _provider.IsRewardedReady;
        
        /// <summary>
        /// Same back-off handling as LoadInterstitial, but the flag is public; MoPubProvider calls
        /// this with false after a consent change, which resets the back-off.
        /// </summary>
        public IPromise<bool> LoadRewarded(bool exponentialBackOff = false)
        {
            if (_provider == null) throw new ProviderNotSetupException();

            if (_rewardedLoadBackOff == null)
            {
                _rewardedLoadBackOff = new ExponentialBackOff(() => LoadRewarded(true));
            }
            else if(!exponentialBackOff)
            {
                _rewardedLoadBackOff.Reset();
            }
            
            return WaitUntilIntialized().ThenInMainThread(() => _provider.LoadRewarded().Then(loaded => {
                if (loaded)
                {
                    _rewardedLoadBackOff?.Succeded();
                }
                else
                {
                    _rewardedLoadBackOff?.Failed();
                }
                return loaded;
            }));
        }
        
        public IPromise<ActionToken> DisplayRewarded(AdsLocation location)
        {
            return DisplayRewarded(location.ToString());
        }
        
        /// <summary>
        /// Mirrors DisplayInterstitial but resolves with an ActionToken. The provider yields a null
        /// or empty token when no reward event arrived during the video, in which case the result
        /// is null and nothing is marked or sent.
        /// </summary>
        public IPromise<ActionToken> DisplayRewarded(string location = null)
        {
            ShowLoadingScreen();
            return WaitUntilIntialized().Then(() => {
                if (_provider.IsRewardedReady)
                {
                    DestroyLoadingScreen();
                    AnalyticsCenter.SendRewardedPrint(location);
                    return _provider.DisplayRewarded().Then(token => {
                        if (string.IsNullOrEmpty(token))
                        {
                            return null;
                        }

                        MarkVideoAdsShown(ADS_TYPE.Rewarded, location);

                        // For a granted reward a new DISPLAY_REWARDED ActionToken is sent as JSON
                        // through DataLoader.GetOne; that call's returned value is ignored and the
                        // token is returned without waiting on it.
                        ActionToken action_token = new ActionToken(ACTION_ID.DISPLAY_REWARDED.ToString(), null);
                        
                        DataLoader.GetOne<ActionToken>(
                            "/signed/ads/reward/video/create",
                            "action_token",
                            action_token.ToJSON(), null, true, null, false,
                            false, false, true,
                            null, 3, TIME_UNIT.Hours);

                        return action_token;
                    });
                }
                // No template: start a load and resolve null immediately.
                if (_loadingScreen == null)
                {
                    LoadRewarded();
                    return Promise<ActionToken>.Resolved(null);
                }
                // Same timeout race as the interstitial path: a TimeoutException rejection when
                // the timer wins, null when the load fails, or the token from a display that
                // completes while the result is still pending.
                Promise<ActionToken> result = new Promise<ActionToken>();
                Sequence timeoutSequence = Sequence.Create()
                    .AddDelay(TimeOutSecond)
                    .AddAction(() => {
                        if (result.CurState == PromiseState.Pending)
                        {
                            AnalyticsCenter.NoFillRewardedAds();
                            result.Reject(new TimeoutException());
                            DestroyLoadingScreen();
                        }
                    });
                LoadRewarded().Then(loaded => {
                    timeoutSequence.StopNow();
                    DestroyLoadingScreen();
                    if (loaded && result.CurState == PromiseState.Pending)
                    {
                        AnalyticsCenter.SendRewardedPrint(location);
                        return _provider.DisplayRewarded().Then(token => {
                            if (string.IsNullOrEmpty(token))
                            {
                                return null;
                            }

                            MarkVideoAdsShown(ADS_TYPE.Rewarded, location);
                            
                            ActionToken action_token = new ActionToken(ACTION_ID.DISPLAY_REWARDED.ToString(), null);
                        
                            DataLoader.GetOne<ActionToken>(
                                "/signed/ads/reward/video/create",
                                "action_token",
                                action_token.ToJSON(), null, true, null, false,
                                false, false, true,
                                null, 3, TIME_UNIT.Hours);

                            return action_token;
                        }).Then(token => {
                            if (result.CurState == PromiseState.Pending)
                            {
                                result.Resolve(token);
                            }
                            return token;
                        });
                    }
                    
                    if (result.CurState == PromiseState.Pending)
                    {
                        result.Resolve(null);
                    }
                    return Promise<ActionToken>.Resolved(null);
                });
                timeoutSequence.Run();
                return result;
            }).Then(shown => {
                if ((JSONNode)shown)
                {
                    MarkVideoAdsShown(ADS_TYPE.Rewarded, location);
                }
                return shown;
            });
        }

        /// <summary>
        /// Creates the banner only after SDK initialization; the provider ignores the call while a
        /// banner is already showing.
        /// </summary>
        public IPromise DisplayBanner()
        {
            return WaitUntilIntialized().Then(() => {
                _provider.DisplayBanner();
            });
        }

        /// <summary>
        /// Runs immediately without waiting for initialization.
        /// </summary>
        public void HideBanner()
        {
            if (_provider == null) return;
            
            _provider.HideBanner();
        }
        
        /// <summary>
        /// Returns the pending consent promise when one exists, so repeated calls share a single
        /// popup. Once initialized, if the provider says a dialog is needed or force is set, the
        /// custom popup is used when both prefab and canvas are configured and the provider's
        /// dialog otherwise, and SendGDPRPopupShowEvent reports which. When no dialog is needed
        /// both ad types are preloaded directly on the provider and the promise rejects, so a
        /// rejection here can mean no popup was needed.
        /// </summary>
        public IPromise<bool> ShowGDPRPopUp(bool force = false)
        {
            if (_gdprPromise != null && _gdprPromise.CurState == PromiseState.Pending)
            {
                return _gdprPromise;
            }
            
            _gdprPromise = WaitUntilIntialized().ThenInMainThread(() => {
                if (_provider.CanShowPopUp() || force)
                {
                    
                    if (GDPRPopup == null || GDPRCanvas == null)
                    {
                        GDPREvents.SendGDPRPopupShowEvent(false);
                        return _provider.ShowGDPRPopUp(force);
                    }

                    GDPREvents.SendGDPRPopupShowEvent(true);
                    GDPRPopup popup = GameObject.Instantiate(GDPRPopup, GDPRCanvas);
                    return popup.GetCallBack();
                }
                    
                _provider.LoadRewarded();
                _provider.LoadInterstitial();
                return Promise<bool>.Rejected(new Exception("No PopUp needed."));
            });

            return _gdprPromise;
        }
        
        /// <summary>
        /// After initialization, applies and reports a consent choice only when it differs from the
        /// provider's current status.
        /// </summary>
        internal void SetGDPRConsent(GDPREvents.CONSENT_TYPE type)
        {
            WaitUntilIntialized().Then(() => {
                if (GetGDPRConsent() != type)
                {
                    _provider.SetGDPRConsent(type);
                    GDPREvents.SendGDPRStatusChangedEvent(type);
                }
            });
        }
        
        public GDPREvents.CONSENT_TYPE GetGDPRConsent()
        {
            return _provider.GetGDPRConsent();
        }
        
        /// <summary>
        /// Every change is written to DataCache so the constructor can read it back.
        /// </summary>
        private void SetNbGamesCount(int nb)
        {
            _nbGamesCount = nb;
            DataCache.CacheValue(NbGamesCountKey, _nbGamesCount, -1, TIME_UNIT.Milliseconds);
        }

        /// <summary>
        /// Resolves at once after the first successful wait; before that, each call starts its own
        /// polling coroutine through MainThreadExecutor.
        /// </summary>
        private IPromise WaitUntilIntialized()
        {
            if (_isProviderInitialized)
            {
                return Promise.Resolved();
            }

            Promise prm = new Promise();
            MainThreadExecutor.ExecuteCoroutine(WaitUntilInitializedCoroutine(prm));
            
            return prm;
        }

        /// <summary>
        /// Polls every 0.1 s until the provider's IsSDKInitialized returns true, then waits one
        /// more tick before resolving. With no provider the loop ends at once and the promise
        /// rejects, leaving the cached flag false.
        /// </summary>
        private IEnumerator WaitUntilInitializedCoroutine(Promise prm)
        {
            WaitForSeconds waiting = new WaitForSeconds(0.1f);
            
            while(_provider != null && !_provider.IsSDKInitialized())
            {
                yield return waiting;
            }
            
            yield return waiting;

            _isProviderInitialized = _provider != null;
            if (_isProviderInitialized)
            {
                prm.Resolve();
            }
            else
            {
                prm.Reject(new Exception("No Provider Defined."));
            }
        }
    }
}
