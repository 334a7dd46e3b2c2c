/*
 * Handles the account operations against the backend: account creation, the login paths, session
 * checks, and loading and updating profiles. Creation and login calls post a JSON body through
 * RequestHandler, pass the response data to Session.Instance.Init on the main thread, and then
 * resolve their own promise with a LoginResponse. This means the session is set before callers
 * continue. Profile reads run SDK.Init first and then call DataLoader with the cache key
 * "UserAccount_" plus the user id, which is the same key GetMyLocalProfile reads without a
 * request. Update calls post the change and then resolve with the user reloaded through
 * ReloadMyself, which chains SDK.Init and GetProfile.
 */
using UnityEngine;
using RSG;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;

using AlreNor.Tools.Extensions;

namespace AlreNor.Services.MetaGame
{
    /// <summary>
    /// Static helpers only; the account state lives in Session.Instance and in the data cache, not
    /// in this class.
    /// </summary>
    public static class Account
    {

        /// <summary>
        /// Creates the account with specified email password firstName lastName and slug.
        /// </summary>
        /// <returns>The account.</returns>
        /// <param name="mail">Mail.</param>
        /// <param name="password">Password.</param>
        /// <param name="firstName">First name.</param>
        /// <param name="lastName">Last name.</param>
        /// <param name="slug">Slug.</param>
        public static IPromise<LoginResponse> Create(string mail, string password, string firstName, string lastName, string slug)
        {
            // A separate promise is returned instead of the request chain, so callers are resolved
            // only after Session.Instance.Init has run on the main thread. Request errors are
            // passed on through Reject.
            Promise<LoginResponse> prm = new Promise<LoginResponse>();
            JSONObject parameters = new JSONObject();
            parameters.Add("mail", mail);
            parameters.Add("password", password);
            parameters.Add("firstname", firstName);
            parameters.Add("lastname", lastName);
            parameters.Add("slug", slug);

            RequestHandler.Post("/user/create", parameters).ThenInMainThread(delegate (APIResponse js) {
                Session.Instance.Init(js.Data);
                prm.Resolve(new LoginResponse(js));
            }).Catch(delegate (System.Exception err) {
                prm.Reject(err);
            }).Done();


            return prm;
        }

        /// <summary>
        /// parameters may be null and is posted unchanged; needSDKInitialized is false, so this can
        /// run before the SDK is set up.
        /// </summary>
        public static IPromise<LoginResponse> CreateAnonymous(JSONObject parameters = null)
        {
            Promise<LoginResponse> promise = new Promise<LoginResponse>();

            RequestHandler.Post("/user/create/anonymous", parameters, needSDKInitialized: false).ThenInMainThread(delegate (APIResponse js) {
                // The isAnonymous flag is added to the response data itself before the session
                // reads it, so the session built from it carries the flag.
                js.Data.Add("isAnonymous", true);
                Session.Instance.Init(js.Data);
                promise.Resolve(new LoginResponse(js));
            }).Catch(delegate (System.Exception err) {
                Debug.Log("Failed creating anonymous account");
                Debug.Log(err);

                promise.Reject(err);
            }).Done();

            return promise;
        }

        /// <summary>
        /// Login the specified mail and password.
        /// </summary>
        /// <returns>The login.</returns>
        /// <param name="mail">Mail.</param>
        /// <param name="password">Password.</param>
        public static IPromise<LoginResponse> Login(string mail, string password)
        {
            Promise<LoginResponse> prm = new Promise<LoginResponse>();
            JSONObject parameters = new JSONObject();
            parameters.Add("mail", mail);
            parameters.Add("password", password);
            // Like anonymous creation, login does not wait for the SDK to be initialized.
            RequestHandler.Post("/user/login", parameters, needSDKInitialized: false).ThenInMainThread(delegate (APIResponse js) {
                Session.Instance.Init(js.Data);
                prm.Resolve(new LoginResponse(js));
            }).Catch(delegate (System.Exception err) {
                prm.Reject(err);
            }).Done();
            return prm;
        }


        /// <summary>
        /// Logins to the alrenor backend with facebook
        /// </summary>
        /// <returns>The with facebook.</returns>
        /// <param name="json">JSON returned after Facebook login.</param>
        public static IPromise<LoginResponse> LoginWithFacebook(JSONObject json)
        {
            string mail = json["email"];
            string id = json["id"];
            string firstName = json["first_name"];
            string lastName = json["last_name"];
            // A missing gender becomes 0, "male" maps to UserGender.MALE, and every other string
            // maps to UserGender.FEMALE. For example, "female", "other" or "" all give FEMALE.
            int gender = json["gender"] == null ? 0 : (json["gender"].AsString.Equals("male") ? UserGender.MALE : UserGender.FEMALE);
            string birthdate = json["birthday"];
            string accessToken = json["access_token"];
            // Location id and name stay null unless the "location" key exists, and they are still
            // added to the request body as null values.
            string locationId = null;
            string locationName = null;
            if (json.Has("location"))
            {
                JSONObject location = json["location"].AsObject;
                locationId = location["id"];
                locationName = location["name"];
            }


            return LoginWithFacebook(mail, id, firstName, lastName, gender, birthdate, locationId, locationName, accessToken);
        }

        /// <summary>
        /// Logins to the alrenor backend with facebook
        /// </summary>
        /// <returns>The with facebook.</returns>
        /// <param name="mail">Mail.</param>
        /// <param name="facebookId">Facebook identifier.</param>
        /// <param name="firstName">First name.</param>
        /// <param name="lastName">Last name.</param>
        /// <param name="gender">Gender.</param>
        /// <param name="birthdate">Birthdate.</param>
        /// <param name="locationId">Location identifier.</param>
        /// <param name="locationName">Location name.</param>
        /// <param name="accessToken">Access token.</param>
        public static IPromise<LoginResponse> LoginWithFacebook(string mail, string facebookId, string firstName, string lastName, int gender, string birthdate, string locationId, string locationName, string accessToken)
        {
            Promise<LoginResponse> prm = new Promise<LoginResponse>();

            JSONObject json = new JSONObject();
            json.Add("mail", mail);
            json.Add("facebook_id", facebookId);
            json.Add("firstname", firstName);
            json.Add("lastname", lastName);
            json.Add("gender", gender);
            json.Add("birthdate", birthdate);
            json.Add("location_id", locationId);
            json.Add("location_name", locationName);
            json.Add("accessToken", accessToken);

			// The analytics Facebook id is set before the request is sent, so it is recorded even
			// when the backend login fails.
			GameAnalyticsSDK.GameAnalytics.SetFacebookId(facebookId);

            RequestHandler.Post("/user/login/facebook", json).ThenInMainThread(delegate (APIResponse js)
            {
                Session.Instance.Init(js.Data);
                prm.Resolve(new LoginResponse(js));
            }).Catch(delegate (System.Exception err) {
                prm.Reject(err);
            });

            return prm;

        }

        /// <summary>
        /// Authentifies the client through Alrenor backend
        /// </summary>
        /// <returns>The authentify.</returns>
        public static IPromise<JSONObjectClass> Authentify()
        {
            // Without an open session this rejects at once with NOT_LOGGED_IN and makes no
            // request.
            if (!Session.Instance.IsOpen)
                return Promise<JSONObjectClass>.Rejected(new AlreNorError(ERROR_STATUS.NOT_LOGGED_IN, "You are not logged in."));

            return DataLoader.GetOne<JSONObjectClass>("/user/auth", null, needSDKInitialized: false);
        }

        /// <summary>
        /// Ask for a new password for a specified user using its emails
        /// </summary>
        /// <param name="mail">Mail</param>
        /// <returns></returns>
        public static IPromise<APIResponse> AskForgottenPassword(string mail)
        {
            JSONObject parameters = new JSONObject();
            parameters.Add("mail", mail);
            return RequestHandler.Post("/user/forgot/password", parameters);
        }

        /// <summary>
        /// Resolves with the "available" flag from the response data; request failures reject the
        /// returned promise.
        /// </summary>
        public static IPromise<bool> CheckSlugAvailable(string slug)
        {
            JSONObject json = new JSONObject();
            json.Add("slug", slug);
            return RequestHandler.Post("/user/verify/slug", json).Then(delegate (APIResponse js)
            {
                return js.Data["available"].AsBool;
            });
        }

        public static IPromise<APIResponse> Resume() {

            // Without an open session this resolves with APIResponse.SuccessResponse and contacts
            // no server, so callers need not check the login state first.
            if (!Session.Instance.IsOpen)
            {
                Promise<APIResponse> res = new Promise<APIResponse>();
                res.Resolve(APIResponse.SuccessResponse);
                return res;
            }
            return RequestHandler.Post("/stats/resume");
            
        }


        public static void Logout()
        {
            // Closes the session first and then clears the SDK cache, so cached data from this
            // session is dropped at logout.
            Session.Instance.Close();
            SDK.ClearCache();
        }

        /// <summary>
        /// Updates user name
        /// </summary>
        /// <param name="name">New user name from user</param>
        /// <returns></returns>
        public static IPromise<SelfUser> UpdateUserName(string name) {

            // Names shorter than three characters are rejected without a request, so "ab" fails
            // here while "abc" is posted.
            if(name.Length < 3)
                return Promise<SelfUser>.Rejected(new AlreNorError(ERROR_STATUS.NOT_LOGGED_IN, "You are not logged in."));

            JSONObject json = new JSONObject();
            json.Add("username", name);
            Promise<SelfUser> prm = new Promise<SelfUser>();
            // The promise resolves with the user fetched again through ReloadMyself, not with the
            // update response, so callers get the profile after the change. Failures of either
            // step reject it.
            RequestHandler.Post("/user/update/username", json).ThenInMainThread (delegate (APIResponse res) {
                ReloadMyself().ThenInMainThread ( delegate(SelfUser user) {
                     prm.Resolve(user);
                }).CatchInMainThread( prm.Reject ).Done();
            }).Catch (delegate (System.Exception err) {
                prm.Reject(err);
            }).Done();
            return prm;

        }

        public static IPromise<User> UpdateUser(string slug, string firstName, string lastName, int gender, string birthdate, Sprite image)
        {
            // The sprite's whole texture is sent, not just the sprite's own region.
            return UpdateUser(slug, firstName, lastName, gender, birthdate, image.texture);
        }

        public static IPromise<User> UpdateUser(string slug, string firstName, string lastName, int gender, string birthdate, Texture2D image) {

            JSONObject json = new JSONObject();
            json.Add("firstname", firstName);
            json.Add("lastname", lastName);
            json.Add("gender", gender);
            json.Add("birthdate", birthdate);
            json.Add("slug", slug);

            Promise<User> promise = new Promise<User>();

            // The image is encoded by the GetBytes extension and sent as a form file named
            // image.png next to the JSON fields.
            RequestHandler.Post ("/user/update", json, true, new FormFile(image.GetBytes (), "image.png")).ThenInMainThread (delegate(APIResponse response) {
                // The reloaded SelfUser is returned as a User.
                Account.ReloadMyself().Then (delegate (SelfUser myself) {
                    promise.Resolve (myself);
                }).Catch (promise.Reject);
            }).Catch (delegate(System.Exception err) {
                promise.Reject (err);
            });

            return promise;
        }

        /// <summary>
        /// Reloads myself.
        /// </summary>
        /// <returns>The myself.</returns>
        /// <param name="isSDKInit"> if set to <c>true</c> is sdk init.</param>
        public static IPromise<SelfUser> ReloadMyself(bool isSDKInit = false)
        {

            // Only SDK-init callers are rejected early when logged out; other callers go on to
            // SDK.Init.
            if (isSDKInit && !Session.Instance.IsOpen)
                return Promise<SelfUser>.Rejected(new System.Exception("You are not logged in"));

            // After SDK.Init resolves, the profile is requested with forceReset set to true.
            return SDK.Init(true, false, isSDKInit).Then(delegate (LoginResponse res) {
                return GetProfile(true, isSDKInit);
            });
        }

        /// <summary>
        /// Reads the cache synchronously and makes no request. When logged out it returns a new
        /// empty SelfUser without caching it.
        /// </summary>
        public static SelfUser GetMyLocalProfile() {
            if (!Session.Instance.IsOpen) return new SelfUser();

            CachedData data = null;
            string cacheKey = "UserAccount_" + Session.Instance.Id;

            DevTools.Cache.DataCache.GetOne<SelfUser>(cacheKey, out data);
            // When there is no entry, an empty SelfUser is cached under the key GetProfile uses,
            // so later calls here find an entry until a real profile is loaded.
            if (data == null) {
                SelfUser myself = new SelfUser();
                DevTools.Cache.DataCache.CacheOne(cacheKey, myself, -1L, TIME_UNIT.Milliseconds, false);
                return myself;
            }

            return data.Extract<SelfUser> ();

        }

        /// <summary>
        /// Gets your profile.
        /// </summary>
        /// <returns>The profile.</returns>
        /// <param name="forceReset">If set to <c>true</c> force reset.</param>
        /// <param name="isSDKInit">If set to <c>true</c> is SDK init.</param>
        public static IPromise<SelfUser> GetProfile(bool forceReset = false, bool isSDKInit = false) {

            // The `as` cast gives null if the loaded User is not a SelfUser.
            return SDK.Init(true, false, isSDKInit).Then(delegate (LoginResponse res) {
                return GetProfile(Session.Instance.Id, forceReset, isSDKInit).Then(delegate(User me) {
                    return me as SelfUser;
                });
            });
        }

        /// <summary>
        /// Gets the profile.
        /// </summary>
        /// <returns>The profile.</returns>
        /// <param name="userId">User identifier.</param>
        /// <param name="forceReset">If set to <c>true</c> force reset.</param>
        /// <param name="isSDKInit">If set to <c>true</c> is sDK init.</param>
        public static IPromise<User> GetProfile(string userId, bool forceReset = false, bool isSDKInit = false)
        {
            return SDK.Init(true, false, isSDKInit).Then(delegate (LoginResponse res) {   
                // Comparing with the session id picks the SelfUser type for the current user. This
                // makes the cached entry for your own account a SelfUser, matching the type
                // GetMyLocalProfile extracts.
                bool isMe = userId.Equals(Session.Instance.Id);
                string cacheKey = "UserAccount_" + userId;

                JSONObject json = new JSONObject();
                json.Add("user_id", userId);

                if (isMe) {
                    // The SelfUser is upcast to User so both branches return the same promise
                    // type.
                    return DataLoader.GetOne<SelfUser>("/user/get/profile", "profile", json, cacheKey, true, null, false, false, forceReset, !isSDKInit).Then<User>(delegate(SelfUser selfUser) {
                        return selfUser;
                    });
                }else {
                    return DataLoader.GetOne<User>("/user/get/profile", "profile", json, cacheKey, true, null, false, false, forceReset, !isSDKInit);
                }

            });


        }

        /// <summary>
        /// Update current SelfUser
        /// </summary>
        /// <param name="userData">User data from user</param>
        /// <returns></returns>
        public static IPromise<SelfUser> UpdateUserData(SelfUser userData) {

            // Only the logged-in user's own data can be updated; any other id is rejected before a
            // request.
            bool isMe = userData.Id.Equals (Session.Instance.Id);
            if (!isMe) return Promise<SelfUser>.Rejected(new System.Exception("Cannot update another user than yourself")); 

            // Loads the profile without forcing a reset, copies userData into it in place, and
            // resolves with that same object. Nothing is posted to the server here.
            return GetProfile().Then(delegate (SelfUser selfUser) {
                selfUser.Update(userData);
                return selfUser;
            });
        }



    }

}
