/*
 * Sends POST requests to the game backend, as a player or as an admin, and turns each reply into
 * an APIResponse promise. Init first runs SDK.Init and then loads the workspace settings and,
 * optionally, the selected application. It collects the server URL, timeout, app slug and version
 * into a string dictionary. Post and PostAsAdmin read that dictionary and add session fields to
 * the caller's JSONObject in place. They build the URL and send it through WebRequest.PostRequest.
 * ResolvePromise then maps the reply to success or to its first error.
 */
using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.NET;
using RSG;
using UnityEngine;
using WebRequest = AlreNor.Tools.NET.WebRequest;
using Application = AlreNor.Services.GamingCloud.Application;

namespace AlreNor.Services.DevTools.Request
{
    public static class RequestHandler
    {
        /// <summary>
        /// Builds the dictionary step by step through a promise chain. AppSlug and VersionNumber
        /// are present only when an application was resolved.
        /// </summary>
        private static IPromise<Dictionary<string, string>> Init(bool autoCreateAccount, bool isAdmin = false,
            bool useAppSlug = true, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            return SDK.Init(autoCreateAccount, isAdmin)

                .Then(e => WorkspaceSettings.Get())
                .Then(settings =>
                {
                    data.Add("ProdServerURL", settings.GetUrl(environment));
                    data.Add("RequestTimeout", settings.RequestTimeout.ToString());
                    // When useAppSlug is false, a resolved null stands in for the application, so
                    // the next step adds no slug and GetURL falls back to "api".
                    return useAppSlug
                        ? ApplicationController.GetSelectedApplication(isAdmin)
                        : Promise<Application>.Resolved(null);
                })
                .Then(app =>
                {
                    if (app != null)
                    {
                        data.Add("AppSlug", app.Slug);
                        data.Add("VersionNumber", app.VersionNumber);
                    }

                    return data;
                });
        }

        public static IPromise<APIResponse> Post(string route, JSONObject parameters = null,
            bool needSDKInitialized = true, FormFile file = null)
        {
            var promise = new Promise<APIResponse>();

            // needSDKInitialized is passed to Init as its autoCreateAccount argument.
            Init(needSDKInitialized).Then(data =>
            {
                data.TryGetValue("ProdServerURL", out var url);
                data.TryGetValue("AppSlug", out var slug);
                data.TryGetValue("VersionNumber", out var version);
                // RequestTimeout is in milliseconds. PostRequestCoroutine later divides it by
                // 1000.
                if (!data.TryGetValue("RequestTimeout", out var timeoutParam))
                    timeoutParam = "5000";

                if (parameters == null)
                    parameters = new JSONObject();

                // Any route containing "signed" gets a "signature" and a "timestamp" field. Both
                // are derived from the cached timestamp and the current session id.
                if (route.Contains("signed"))
                {
                    var timestamp = DataCache.GetTimeStamp();
                    parameters.Add("signature",  Encryption.Encrypt(timestamp + Session.Instance.Id, timestamp));
                    parameters.Add("timestamp", timestamp);
                }

                // AddParameters adds to the caller's object in place, so a reused JSONObject keeps
                // these keys.
                parameters = AddParameters(parameters, version);

                var URL = GetURL(route, url, slug);

                // The outer promise is rejected either when Init fails or when the transport
                // fails. On a reply, ResolvePromise settles it.
                WebRequest.PostRequest(URL, parameters, int.Parse(timeoutParam), file)
                    .Then(obj =>
                    {
                        ResolvePromise(URL, obj, promise);
                    })
                    .Catch(err =>
                    {
                        promise.Reject(err);
                    });
            }).Catch(error =>
            {
                promise.Reject(error);
            });

            return promise;
        }

        public static IPromise<APIResponse> PostAsAdmin(string route, JSONObject parameters = null,
            bool useAppSlug = true, bool noCredentials = false, FormFile file = null,
            WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            // Unless noCredentials is set, a closed session for the target environment logs out.
            // It then rejects with NOT_LOGGED_IN without any network call.
            if (!noCredentials && !MemberController.IsSessionOpen(environment))
            {
                MemberController.LogOut();
                Debug.Log("You are not logged in.");
                return Promise<APIResponse>.Rejected(new AlreNorError(ERROR_STATUS.NOT_LOGGED_IN,
                    "You are not logged in."));
            }

            var promise = new Promise<APIResponse>();

            Init(false, true, useAppSlug, environment).Then(data =>
            {
                data.TryGetValue("ProdServerURL", out var url);
                data.TryGetValue("AppSlug", out var slug);
                data.TryGetValue("VersionNumber", out var version);
                if (!data.TryGetValue("RequestTimeout", out var timeoutParam))
                    timeoutParam = "5000";

                if (parameters == null)
                    parameters = new JSONObject();

                // environment may be null here. AddAdminParameters then uses the current workspace
                // environment.
                parameters = AddAdminParameters(parameters, environment);

                var URL = GetURL(route, url, slug);

                WebRequest.PostRequest(URL, parameters, int.Parse(timeoutParam), file).Then(obj =>
                {
                    ResolvePromise(URL, obj, promise, true);
                        
                }).Catch(err =>
                {
                    promise.Reject(err);
                });
            }).Catch(error =>
            {
                promise.Reject(error);
            });

            return promise;
        }

		/// <summary>
		/// Runs the same admin request against PRODUCTION and STAGE, or only once when the
		/// workspace is LOCAL. It returns each response keyed by its environment.
		/// </summary>
		public static IPromise<Dictionary<WorkspaceSettings.ENVIRONMENT, APIResponse>> PostAsAdminForStageProd(string route,
			JSONObject parameters = null, bool useAppSlug = true, bool noCredentials = false, FormFile file = null)
		{
			Dictionary<WorkspaceSettings.ENVIRONMENT, APIResponse> dictionaryAPIResponse =
				new Dictionary<WorkspaceSettings.ENVIRONMENT, APIResponse>();
			List<IPromise<APIResponse>> promises = new List<IPromise<APIResponse>>();
			if (WorkspaceSettings.GetEnvironment() != WorkspaceSettings.ENVIRONMENT.LOCAL)
			{
				// AddAdminParameters adds to the object it receives. The production call therefore
				// gets an object parsed from the serialized parameters, and the stage call gets
				// the original, so the two calls do not add their fields to the same object.
				promises.Add(PostAsAdmin(route, parameters != null ? JSONNode.Parse(parameters.ToString()).AsObject : null, useAppSlug, noCredentials, file,
					WorkspaceSettings.ENVIRONMENT.PRODUCTION).Then(result =>
				{
					dictionaryAPIResponse.Add(WorkspaceSettings.ENVIRONMENT.PRODUCTION,result);
					return result;
				}));
				promises.Add(PostAsAdmin(route, parameters, useAppSlug, noCredentials, file,
					WorkspaceSettings.ENVIRONMENT.STAGE).Then(result =>
				{
					dictionaryAPIResponse.Add(WorkspaceSettings.ENVIRONMENT.STAGE,result);
					return result;
				}));
			}
			else
			{
				// With no environment given, the LOCAL call resolves its session through
				// WorkspaceSettings.GetEnvironment().
				promises.Add(PostAsAdmin(route, parameters, useAppSlug, noCredentials, file).Then(result =>
				{
					dictionaryAPIResponse.Add(WorkspaceSettings.ENVIRONMENT.LOCAL,result);
					return result;
				}));
			}
			// The dictionary is filled by each request's Then callback. If any request rejects,
			// the combined promise rejects and no dictionary is returned.
			return Promise<APIResponse>.All(promises).Then(results =>
				Promise<Dictionary<WorkspaceSettings.ENVIRONMENT,APIResponse>>.Resolved(dictionaryAPIResponse)
			);
		}

        /// <summary>
        /// A non-success reply rejects with its first error. When that error is WRONG_TOKEN, admin
        /// calls log the member out and player calls close the session before rejecting.
        /// </summary>
        private static void ResolvePromise(string url, JSONNode obj, Promise<APIResponse> promise,
            bool isAdmin = false)
        {
            var response = new APIResponse(obj as JSONObject);

            if (response.IsSuccess)
            {
                promise.Resolve(response);
                return;
            }

            if (response.Errors[0] != null && response.Errors[0].Code == ERROR_STATUS.WRONG_TOKEN)
            {
                if (isAdmin)
                {
                    MemberController.LogOut();
                }
                else
                {
                    Session.Instance.Close();
                }
            }

            promise.Reject(response.Errors[0]);
        }

        /// <summary>
        /// For example, base "X", slug null and route "/user" give "X/api/user". With slug "game"
        /// the result is "X/game/user". The route is appended as given, so it needs its own leading
        /// '/'.
        /// </summary>
        private static string GetURL(string route, string prodServerURL, string appSlug = null)
        {
            return prodServerURL + "/" + (appSlug ?? "api") + route;
        }

        /// <summary>
        /// Player fields include a fixed "device" value of "android". "id" and "token" are added
        /// only when the session has them.
        /// </summary>
        private static JSONObject AddParameters(JSONObject parameters, string versionNumber)
        {
            parameters.Add("deviceId", Session.Instance.DeviceId);
            parameters.Add("app_version", versionNumber);
            parameters.Add("language", DevTools.Language.LanguageConverter.GetSystemLanguageFormatedForBack());
            parameters.Add("device", "android");
            // A missing session id or token is simply left out of the form.
            if (Session.Instance.Id != null)
                parameters.Add("id", Session.Instance.Id);
            if (Session.Instance.Token != null)
                parameters.Add("token", Session.Instance.Token);
            return parameters.AsObject;
        }
        /// <summary>
        /// Admin fields come from MemberController.SESSIONS for the resolved environment.
        /// "deviceId" is always added, while "id" and "token" are added only while that session is
        /// open.
        /// </summary>
        private static JSONObject AddAdminParameters(JSONObject parameters, WorkspaceSettings.ENVIRONMENT? environment = null)
		{
            if (environment == null)
                environment = WorkspaceSettings.GetEnvironment();
            WorkspaceSettings.ENVIRONMENT targetEnvironment = environment.Value;
            parameters.Add("device", "editor");
            parameters.Add("deviceId", MemberController.SESSIONS[targetEnvironment].DeviceId);
            if (MemberController.IsSessionOpen(targetEnvironment))
            {
                parameters.Add("id", MemberController.SESSIONS[targetEnvironment].Id);
                parameters.Add("token", MemberController.SESSIONS[targetEnvironment].Token);
            }
            return parameters.AsObject;
        }
    }
}
