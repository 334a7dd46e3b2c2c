/*
 * Wraps one Facebook Graph API GET request in a promise. The constructor builds the SDK callback,
 * which rejects on cancellation, on error text or on a missing result dictionary, and otherwise
 * parses the raw result into a JSONObject. StartCall sends the request. ResultPromise exists from
 * construction and is settled only by the callback.
 */
using System;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;

namespace AlreNor.Tools.Facebook
{
    public class FBDelegate
    {
        global::Facebook.Unity.FacebookDelegate<IGraphResult> Deleg;
        Promise<JSONObject> resultPromise = null;

        readonly string route;
        readonly Dictionary<string, string> parameters;

        public FBDelegate(string route, Dictionary<string, string> parameters = null)
        {
            this.route = route;
            resultPromise = new Promise<JSONObject>();

            // FB.API receives an empty dictionary rather than null when no parameters are given.
            if (parameters == null)
            {
                parameters = new Dictionary<string, string>();
            }

            this.parameters = parameters;

            Deleg = (IGraphResult result) =>
            {
                if (result.Cancelled || 
                    !string.IsNullOrEmpty(result.Error) || 
                    result.ResultDictionary == null)
                {
                    // The message carries the route, the error text and the raw response, so the
                    // failing request can be identified.
                    resultPromise.Reject(new Exception("Route : " + route + " Error: " + result.Error + " result : " + result.RawResult));
                    return;
                }
                // Parse the result and give it back
                JSONObject json = JSONNode.Parse(result.RawResult).AsObject;
                resultPromise.Resolve(json);
                return;
            };
        }

        public IPromise<JSONObject> ResultPromise
        {
            get {
                return resultPromise;
            }
        }

        public void StartCall()
        {
            // Deferred to MainThreadExecutor's update, so the request is sent from there rather
            // than on the caller's stack.
            MainThreadExecutor.ExecuteInUpdate(() =>
            {
                FB.API(route, global::Facebook.Unity.HttpMethod.GET, Deleg, parameters);
            });
        }
    }
}
