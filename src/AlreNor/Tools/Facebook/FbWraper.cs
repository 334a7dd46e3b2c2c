using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using RSG;
using UnityEngine;
using Facebook.Unity;

namespace AlreNor.Tools.Facebook
{
    public class FbWraper
    {
        Promise<JSONObject> logInPromise;
        static FbWraper instance;

        FbWraper()
        {
            FB.Init(InitCallback, OnHideUnity);
        }

        public static FbWraper Instance
        {
            get {
                if (instance == null)
                {
                    instance = new FbWraper();
                }
                return instance;
            }
        }

        public static void Init()
        {
            FbWraper wp = FbWraper.Instance;
            // succesfully instantiated, do nothing more.
        }

        void InitCallback()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                Debug.Log("Failed to Initialize the Facebook SDK");
            }
        }

        void OnHideUnity(bool isGameShown)
        {
            if (!isGameShown)
            {
                // Pause the game - we will need to hide
                Time.timeScale = 0;
            }
            else
            {
                // Resume the game - we're getting focus again
                Time.timeScale = 1;
            }
        }

        /// <summary>
        /// Logs the user in.
        /// </summary>
        /// <returns>A promise of a <c>JSONObject</c> holding the facebook profile information, rejected on failure.</returns>
        public IPromise<JSONObject> LogIn()
        {
            logInPromise = new Promise<JSONObject>();
            List<string> permissions = new List<string>()
                {"public_profile", "email", "user_friends", "user_birthday", "user_location", "user_gender"};
            
            FB.LogInWithReadPermissions(permissions, AuthCallback);


            return logInPromise;
        }

        public void Logout()
        {
            FB.LogOut();
        }

        void AuthCallback(ILoginResult result)
        {
            if (!FB.IsLoggedIn)
            {
                logInPromise.Reject(new Exception("User cancelled login"));
                return;
            }

            // Get all the information of the user
            FBDelegate request = new FBDelegate("me?fields=id, first_name, last_name, gender, email, birthday, location");


            request.ResultPromise.Then((JSONObject js) =>
            {
                js.Add("access_token", result.AccessToken.TokenString); 
                logInPromise.Resolve(js);
            }).Catch((Exception err) =>
            {
                logInPromise.Reject(err);
            }).Done();
            // the method will put result in the promise
            request.StartCall();
        }
    }
}
