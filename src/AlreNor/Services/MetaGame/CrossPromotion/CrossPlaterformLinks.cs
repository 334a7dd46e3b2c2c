/*
 * Holds a map from platform key to link URL, read from a flat JSON object, and builds a click URL
 * from it with tracking query parameters.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.GamingCloud;
using AlreNor.Tools.NET;
using RSG;
using UnityEngine;


namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class CrossPlaterformLinks : JSONBasedClass
    {
        Dictionary<string, string> links;

        public CrossPlaterformLinks()
        {
            links = new Dictionary<string, string>();

        }
        public CrossPlaterformLinks(JSONObject json) : this()
        {
            Init(json);
        }

        /// <summary>
        /// Each JSON key becomes one entry. Dictionary.Add throws on a key already present, so a
        /// second Init with overlapping keys fails.
        /// </summary>
        public override void Init(JSONObject json)
        {
            foreach (var key in json.Keys)
            {
                links.Add(key, json[key].AsString);
            }
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();
            foreach (var pair in links)
            {
                json.Add(pair.Key, pair.Value);
            }

            return json;
        }

        public bool TryGetValue(string key, out string url)
        {
           return links.TryGetValue(key, out url);
        }

        /// <summary>
        /// Picks the first platform present in the order universal, android, web, ios, so links
        /// with android and ios give the android URL. With none of them it returns null.
        /// </summary>
        public string GetURL()
        {
            List<string> choice = new List<string>()
            {
                "universal",
                "android",
                "web",
                "ios"
            };
            string link = null;
            foreach (var platform in choice)
            {
                if (links.ContainsKey(platform))
                {
                    link = links[platform];
                    break;
                }
            }

            if (link == null)
            {
                return null;
            }
            string advertisingID = string.Empty;
            advertisingID = SystemInfo.deviceUniqueIdentifier;

            // Adds the device identifier, the current application's slug and a fresh GUID, so two
            // calls give URLs with different remote_click_id values.
            var param = new JSONObject()
            {
                { "advertising_id", advertisingID },
                { "site_id", ApplicationController.Application.Slug },
                { "remote_click_id", System.Guid.NewGuid().ToString() }
            };

            return WebRequest.BuildQueryString(link, param);
        }
    }
}
