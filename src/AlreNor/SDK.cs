/*
 * Starts the backend session through one shared sign-in promise, then loads the meta-game services
 * on top of it. Init chains application setup, authentication with an anonymous-account fallback,
 * a user reload, a flush of queued requests and a daily-reward fetch. It keeps that chain so
 * repeat callers share it. InitServices starts the chain, then loads achievements, the shop
 * catalogue, starting inventory and live events in order.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.DailyReward;
using AlreNor.Services.MetaGame.DailyRewards.Model;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.NET;
using RSG;
using Application = AlreNor.Services.GamingCloud.Application;

namespace AlreNor
{
    public static class SDK {
        /// <summary>
        /// Shared sign-in chain. It is null until the first Init and reset to null when the chain
        /// fails, so a later call can retry.
        /// </summary>
        private static IPromise<LoginResponse> _initPromise;

        public static IPromise<LoginResponse> Init(bool autoCreateAccount = true, bool isAdmin = false, bool isSDKInit = false)
        {
            // && binds tighter than ||, so this returns an already-resolved valid response when
            // isSDKInit is true, or when a chain exists and no account creation is asked for,
            // without waiting on that chain.
            if (isSDKInit || (_initPromise != null) && autoCreateAccount == false)
                return Promise<LoginResponse>.Resolved(LoginResponse.ValidResponse);

            if (_initPromise != null)
                return _initPromise;

            var initPromises = new List<IPromise>
                {
                    ApplicationController.Init(isAdmin)
                };

            if (autoCreateAccount == false)
            {
                _initPromise =
                    Promise.All(initPromises)
                        .Then( () => Promise<LoginResponse>.Resolved(LoginResponse.ValidResponse) );
            } else
            {
                _initPromise =
                    Promise.All(initPromises)
                    .Then(() => Promise<LoginResponse>.Resolved(LoginResponse.ValidResponse))
                        .Then( loginResponse => Account.Authentify())
                        .Catch(error =>
                        {
                            // Only these three codes from a AlreNorError lead to creating an
                            // anonymous account. Any other error, or one that is not a
                            // AlreNorError, stays rejected and skips the rest of the chain.
                            var alreNorError = error as AlreNorError;

                            var identifyErrors = new List<ERROR_STATUS>()
                            {
                                ERROR_STATUS.USER_NOT_FOUND,
                                ERROR_STATUS.WRONG_TOKEN,
                                ERROR_STATUS.NOT_LOGGED_IN
                            };

                            if (alreNorError != null && identifyErrors.Contains(alreNorError.Code))
                            {
                                var identity = new JSONObject();
                                identity.Add("team", "faya");
                                return Account.CreateAnonymous(identity).Then(res => Promise<JSONObjectClass>.Resolved(null));
                            }

                            return Promise<JSONObjectClass>.Rejected(error);
                        })
                        .Then( authRes => Account.ReloadMyself(true) )
                        .Then( selfUser =>
                        {
                            // A failed flush is logged and resolves false, so queued requests
                            // never block sign-in.
                            return DataLoader.FlushRequestsPool(true)
                                .Catch(error =>
                                {
                                    UnityEngine.Debug.Log("Failed to flush the requests queue");
                                    UnityEngine.Debug.Log(error);

                                    return Promise<bool>.Resolved(false);
                                });
                        })
                        .Then((didFlush) => DailyRewardController.Get(false, false).Catch(error => Promise<List<DailyRewardProduct>>.Resolved(null)))
                        .Then(dailyRewardProducts => Promise<LoginResponse>.Resolved(LoginResponse.ValidResponse));

            }

            // The promise this handler returns is dropped. It only logs and clears _initPromise so
            // the next Init starts over; a chain already rejected runs it at once, so the chain is kept here.
            var initPromise = _initPromise;
            _initPromise.Catch(error =>
            {
                UnityEngine.Debug.Log(error);

                _initPromise = null;

                return Promise<LoginResponse>.Rejected(error);
            });

            return initPromise;
        }

        public static IPromise<bool> InitServices()
        {
            Init()
            .Catch(error =>
            {
                UnityEngine.Debug.Log("Failed to init the SDK with account creation");
                UnityEngine.Debug.LogError(error);
            });

            // This waits on the sign-in chain the call above started (Init(false) would return at
            // once), so loading starts after sign-in. A failure becomes InvalidResponse and loading
            // still goes on.
            return Init()
                .Catch(error =>
                {
                    UnityEngine.Debug.Log("Failed to init the SDK before loading the services");
                    UnityEngine.Debug.LogError(error);

                    return Promise<LoginResponse>.Resolved(LoginResponse.InvalidResponse);
                })
                .Then(loginResponse => ApplicationController.GetSelectedApplication())
                .Then( application =>
                {
                    // Achievements load only when ModulesConfig has an achievements entry, and
                    // otherwise null is passed on. Later steps ignore their input, and a rejection
                    // there reaches the caller.
                    return (!application.ModulesConfig.ContainsKey("achievements")) ? Promise<Services.MetaGame.Achievements.Model.AchievementsCatalogue>.Resolved(null) :
                        Services.MetaGame.Achievements.AchievementsController.GetAll();
                })
                .Then(achievements => ShopController.GetCatalogue())
                .Then(achievements => ShopController.LoadStartingInventory())
                .Then(shopCategories => LiveOps.GetAll())
                .Then(shopCategories => Promise<bool>.Resolved(true));
        }

        /// <summary>
        /// Posts an empty JSON object to the workspace's URL, with the workspace's request timeout, as a reachability check.
        /// </summary>
        public static IPromise<JSONNode> Ping()
        {
            return WorkspaceSettings.Get().Then(settings => WebRequest.PostRequest(settings.GetUrl(), new JSONObject(), settings.RequestTimeout));
        }

        public static void ClearCache()
        {
            DataCache.RemoveAll();
            Session.Instance.Save();
        }
    }
}
