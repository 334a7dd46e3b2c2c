using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Unity;
using RSG;
using System;
using System.Collections.Generic;

namespace AlreNor.Services.GamingCloud
{
    public static class ApplicationController
    {
        private static string FILE_PATH = "application.json";
        private static string CACHE_KEY = "APPLICATION";

        public static Application Application { get; private set; }
        private static IPromise<Application> _initPromise;

        public static IPromise Init(bool isAdmin = true)
        {
            if (Application != null)
            {
                return Promise.Resolved();
            }

            return GetSelectedApplication(isAdmin)
                .Then((Application app) => Promise.Resolved())
                .Catch((Exception error) => Promise.Resolved());
        }

        /// <summary>
        /// Returns an application if valid from its slug.
        /// </summary>
        /// <param name="appSlug">application slug</param>
        /// <returns></returns>
        public static IPromise<Application> GetOne(string appSlug, bool isAdmin = true, bool forceReset = false)
        {
            return DataLoader.GetOne<Application>(
                isAdmin ? "/admin/application/get" : "/application/get",
                Application.DATA_NAME,
                new JSONObject
                {
                    { "appSlug", appSlug }
                },
                CACHE_KEY,
                false,
                FILE_PATH,
                isAdmin,
                forceReset: forceReset
            );
        }

        /// <summary>
        /// Returns the selected application if there is one stored in the system
        /// </summary>
        /// <returns></returns>
        public static IPromise<Application> GetSelectedApplication(bool isAdmin = true)
        {
            if (_initPromise != null)
            {
                return _initPromise;
            }

            //try cache first
            Application = DataCache.GetOne<Application>(CACHE_KEY);
            if (Application != null)
            {
                _initPromise = Promise<Application>.Resolved(Application);
                return _initPromise;
            }
            //then file
            _initPromise = StreamingAssets.GetObject(FILE_PATH).Then((JSONObject json) =>
            {
                Application = new Application(json);
                return GetOne(Application.Slug, isAdmin);
            }).Catch((Exception error) => Promise<Application>.Rejected(new Exception("No application was selected")));

            _initPromise.Catch((Exception error) =>
            {
                _initPromise = null;
                return Promise<Application>.Rejected(error);
            });

            return _initPromise;
        }

        /// <summary>
        /// Selects an aplication based on the provided slug
        /// </summary>
        /// <param name="appSlug"></param>
        /// <returns></returns>
        public static IPromise<Application> SelectApplication(string appSlug)
        {
            return GetOne(appSlug, true, true).Then((Application application) =>
            {
                Application = application;
                _initPromise = Promise<Application>.Resolved(application);
                //we load the app settings related to the new application we just loaded
                return WorkspaceSettings.Get().Then(
                    (WorkspaceSettings workspaceSettings) =>
                    {
                        var buildTeam = BuildTeam.FindBuildTeam(workspaceSettings.BuildTeamName);
                        if (buildTeam != null)
                        {
                            buildTeam.LoadApplication();
                        }
                        return application;
                    }
                );
            });
        }

        /// <summary>
        /// Update an application with the provided data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="file">iOS certificate</param>
        /// <returns></returns>
        public static IPromise<Application> UpdateApplication(JSONObject data, FormFile file)
        {
            //in case we use a certificate form file, then keystore and pass must be updated
            return GetSelectedApplication().Then((Application app) =>
                {
                    Application.Init(data);
                    Application.UpdateUnitySetting();
                    return DataLoader.GetOne<Application>("/admin/application/update", Application.DATA_NAME, Application.ToJSON(), adminUse: true, file: file);
                })
                .Then((Application app) =>
                {
                    app.KeyStoreName = data["keystoreName"];
                    app.KeyStorePass = data["keystorePass"];
                    Application.Init(app.ToJSON());
                    Application.UpdateUnitySetting();
                    DataCache.CacheOne<Application>(CACHE_KEY, Application);
                    StreamingAssets.SaveObject(FILE_PATH, Application.ToJSON());
                    return Application;
                });
        }

        /// <summary>
        /// Deselect a selected app
        /// </summary>
        public static void DeselectApplication()
        {
            Application = null;
            _initPromise = null;
            DataCache.RemoveOne(CACHE_KEY);
            StreamingAssets.RemoveFile(FILE_PATH);
            ShopSDK.Reset();
        }

        /// <summary>
        /// Create an application (admin)
        /// </summary>
        /// <param name="orgSlug">orgslug</param>
        /// <param name="appName">app name</param>
        /// <param name="appSlug">app slug</param>
        /// <returns></returns>
        public static IPromise<Application> Create(string orgSlug, string appName, string appSlug = null)
        {
            var data = new JSONObject
            {
                { "orgSlug", orgSlug },
                { "name", appName }
            };
            if(appSlug != null)
            {
                data["appSlug"] = appSlug;
            }

            return RequestHandler.PostAsAdminForStageProd("/admin/application/create", data).Then((Dictionary<WorkspaceSettings.ENVIRONMENT, APIResponse> responses) =>
            {
                //we make sure to override the previous cached member applications to have the newly created application now registered
                DataCache.RemoveOne("MEMBER_APPLICATIONS");
                //we response an aplication that we use through apps ctrl select
                var newAppSlug = responses[WorkspaceSettings.GetEnvironment()].Data["appSlug"].AsString;
                return SelectApplication(newAppSlug);
            });
        }
    }
}
