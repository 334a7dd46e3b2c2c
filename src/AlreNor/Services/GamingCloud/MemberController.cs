/*
 * Keeps one admin member session per workspace environment and drives account creation, login and
 * logout against the backend. Create and Login each post once and receive one response per
 * environment. They clear the data cache, open each matching session from its response data, and
 * return the response for the current environment. Each MemberSession persists its id, token and
 * device id through DataCache under a shared key, passing its environment along, and loads that
 * state when constructed. LogOut clears the cache and closes either the local session alone or the
 * production and stage sessions together.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using JSON = AlreNor.Libs.JSON;
using Request = AlreNor.Services.DevTools.Request;

namespace AlreNor.Services.GamingCloud
{
    public static class MemberController
    {
        /// <summary>
        /// Built once when the type loads, so each session reads its cached state at that point.
        /// </summary>
        public static readonly Dictionary<WorkspaceSettings.ENVIRONMENT, MemberSession> SESSIONS = new Dictionary<WorkspaceSettings.ENVIRONMENT, MemberSession>
        {
            { WorkspaceSettings.ENVIRONMENT.PRODUCTION, new MemberSession(WorkspaceSettings.ENVIRONMENT.PRODUCTION) },
            { WorkspaceSettings.ENVIRONMENT.STAGE, new MemberSession(WorkspaceSettings.ENVIRONMENT.STAGE) },
            { WorkspaceSettings.ENVIRONMENT.LOCAL, new MemberSession(WorkspaceSettings.ENVIRONMENT.LOCAL) }
        };

        public static bool IsSessionOpen(WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            if (environment == null) environment = WorkspaceSettings.GetEnvironment();
            // Returns false rather than throwing when the environment has no entry.
            return SESSIONS != null && SESSIONS.ContainsKey(environment.Value) && SESSIONS[environment.Value].IsOpen;
        }

        public static RSG.IPromise<Request.APIResponse> Create(string mail, string password, string firstName, string lastName)
        {
            var param = new JSON.JSONObject()
            {
                { "mail", mail },
                { "password", password },
                { "firstname", firstName },
                { "lastname", lastName }
            };

            return Request.RequestHandler.PostAsAdminForStageProd("/admin/member/create", param, noCredentials: true)
                .Then((apiResponses) =>
                {
                    // Cached data belongs to the previous member, so it is cleared before the new
                    // sessions are saved.
                    DataCache.RemoveAll();
                    foreach (var apiResponse in apiResponses)
                    {
                        // Each environment's response opens that environment's session, so each
                        // session gets its own id and token.
                        SESSIONS[apiResponse.Key].Open(apiResponse.Value.Data);
                    }
                    // The dictionary indexer throws KeyNotFoundException if the current
                    // environment is not among the responses.
                    return RSG.Promise<Request.APIResponse>.Resolved(apiResponses[WorkspaceSettings.GetEnvironment()]);
                }
            );
        }

        public static RSG.IPromise<Request.APIResponse> Login(string mail, string password)
        {
            // When already logged in, this resolves with null and sends no request, so callers
            // must accept a null response.
            if (SESSIONS[WorkspaceSettings.GetEnvironment()].IsOpen) return RSG.Promise<Request.APIResponse>.Resolved(null);

            var param = new JSON.JSONObject()
            {
                { "mail", mail },
                { "password", password }
            };

            return Request.RequestHandler.PostAsAdminForStageProd("/admin/member/login", param, noCredentials: true)
                .Then((apiResponses) =>
                {
                    DataCache.RemoveAll();
                    foreach (var apiResponse in apiResponses)
                    {
                        SESSIONS[apiResponse.Key].Open(apiResponse.Value.Data);
                    }

                    return RSG.Promise<Request.APIResponse>.Resolved(apiResponses[WorkspaceSettings.GetEnvironment()]);
                }
            );
        }

        public static void LogOut()
        {
            DataCache.RemoveAll();

            // Remote logins open production and stage together, so they are closed together; a
            // local session is closed on its own.
            if (WorkspaceSettings.GetEnvironment() == WorkspaceSettings.ENVIRONMENT.LOCAL) SESSIONS[WorkspaceSettings.GetEnvironment()].Close();
            else
            {
                SESSIONS[WorkspaceSettings.ENVIRONMENT.PRODUCTION].Close();
                SESSIONS[WorkspaceSettings.ENVIRONMENT.STAGE].Close();
            }
        }

        public static RSG.IPromise<Dictionary<string, Organization>> GetApplications()
        {
            // Results are cached under MEMBER_APPLICATIONS, the key that
            // OrganizationController.Create clears.
            return DataLoader.GetMap<Organization>("/admin/member/get/applications", "memberships", null, "MEMBER_APPLICATIONS", adminUse: true);
        }
    }

    public class MemberSession : JSON.JSONBasedClass
    {
        private const string CACHE_KEY = "MEMBER_SESSION";

        public MemberSession()
        {
            Init(DataCache.GetJSONObject(CACHE_KEY));
        }

        public MemberSession(WorkspaceSettings.ENVIRONMENT environment)
        {
            Environment = environment;
            Init(DataCache.GetJSONObject(CACHE_KEY));
        }

        public string DeviceId { get; private set; }
        public string Id { get; private set; }
        public string Token { get; private set; }
        public WorkspaceSettings.ENVIRONMENT Environment { get; private set; }

        /// <summary>
        /// A session is open only when both id and token are set; Close clears both.
        /// </summary>
        public bool IsOpen { get { return Id != null && Token != null; } }

        public override void Init(JSON.JSONObject json)
        {
            if (json == null) json = new JSON.JSONObject();
            Id = json["id"];
            Token = json["token"];

            // Without a stored device id, one is formed from the hardware identifier with an
            // ADMIN_ prefix, so it stays the same on this machine.
            if (json.Has("deviceId")) DeviceId = json["deviceId"];
            else DeviceId = "ADMIN_" + SystemInfo.deviceUniqueIdentifier;
        }

        public override JSON.JSONObject ToJSON()
        {
            var json = new JSON.JSONObject();

            // Null fields are left out, so a closed session serializes without id or token.
            if (Id != null) json["id"] = Id;
            if (Token != null) json["token"] = Token;
            if (DeviceId != null) json["deviceId"] = DeviceId;

            return json;
        }

        public void Open(JSON.JSONObject json)
        {
            // Init replaces Id and Token outright, so data lacking them leaves the session closed.
            Init(json);
            Save();
        }

        public void Close()
        {
            // DeviceId is kept, so the device identity survives logout.
            Id = null;
            Token = null;
            Save();
        }

        public void Save()
        {
            DataCache.CacheOne(CACHE_KEY, this, -1L, TIME_UNIT.Milliseconds, true, Environment);
        }
    }
}
