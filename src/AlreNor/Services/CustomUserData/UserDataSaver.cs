/*
 * A static registry of keyed DataSaveModule instances, now marked obsolete so that any use fails
 * to compile. Modules are added by key and restored from a local cache named "USER_DATA_<key>".
 * Pull asks the server for the registered keys, resets and reloads the modules returned, re-caches
 * everything and awaits each module's CustomInit. Push caches first and then posts the JSON of all
 * modules or of selected ones. A GlobalSaveModule under the key "default" backs the typed Set/Get
 * helpers.
 */
using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using RSG;

namespace AlreNor.Services.CustomUserData
{
    [Obsolete("UserDataSaver module has been deprecated. Please use DataSave", true)]
    public static class UserDataSaver
    {
        private static readonly string PullRoute = "/custom_user_data/get";
        private static readonly string PushRoute = "/custom_user_data/send";
        private static readonly string KEY_CACHE = "USER_DATA";
   
        /// <summary>
        /// Shared by every method; the Modules setter replaces the whole registry, including the
        /// global module.
        /// </summary>
        private static Dictionary<string, DataSaveModule> modules = new Dictionary<string, DataSaveModule>();

        public static Dictionary<string, DataSaveModule> Modules
        {
            get => modules;
            set => modules = value;
        }


        /// <summary>
        /// An existing key returns the registered module, cast to T, which throws if it was added
        /// with another type. A new module is restored from its cache right after registration.
        /// </summary>
        public static T AddModule<T>(string key) where T : DataSaveModule, new()
        {
            if(modules.ContainsKey(key)) return (T)modules[key];
            
            var module = new T();
            
            modules.Add(key,module);
            
            RestoreFromCache(key);
            
            return (T) modules[key];
        }

        /// <summary>
        /// Returns null for an unknown key; a key holding another module type makes the cast throw.
        /// </summary>
        public static T GetModule<T>(string key) where T:DataSaveModule
        {
            if (modules.TryGetValue(key, out var module))
            {
                return (T) module;
            }

            return null;
        }

        #region GLOBAL DATA IMPLEMENTATION

        /// <summary>
        /// Global values share the registry with custom modules, so "default" must not be used for
        /// another module type.
        /// </summary>
        private static readonly string GLOBAL_KEY = "default";

        /// <summary>
        /// Creates and restores the global module on first use, and returns the same one after
        /// that.
        /// </summary>
        private static GlobalSaveModule GetGlobalSave()
        {
            return AddModule<GlobalSaveModule>(GLOBAL_KEY);
        }
        public static bool GlobalDataHasKey(string key)
        {
            return GetGlobalSave().HasKey(key);
        }

        public static void DeleteGlobalData(string key)
        {
            GetGlobalSave().DeleteKey(key);
        }

        public static void DeleteGlobalData()
        {
            GetGlobalSave().Reset();
        }
        
        /// <summary>
        /// The string, int and float setters reach this through implicit conversion to JSONNode.
        /// </summary>
        private static void SetNode(string key, JSONNode value)
        {
            GetGlobalSave().Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            SetNode(key,value);
        }

        public static void SetInt(string key, int value)
        {
            SetNode(key,value);
        }
        public static void SetFloat(string key, float value)
        {
            SetNode(key,value);
        }

        /// <summary>
        /// Getters convert the default into a JSONNode and the result back into the requested type.
        /// </summary>
        private static JSONNode GetNode(string key, JSONNode defaultValue)
        {
            return GetGlobalSave().Get(key, defaultValue);
        }

        public static string GetString(string key, string defaultValue = null)
        {
            return GetNode(key,defaultValue);
        }

        public static int GetInt(string key, int defaultValue=0)
        {
            return GetNode(key,defaultValue);
        }

        public static float GetFloat(string key, float defaultValue = 0.0f)
        {
            return GetNode(key,defaultValue);
        }
        #endregion
        /// <summary>
        /// Only the keys registered at call time are requested. A response without
        /// "custom_user_data" rejects; otherwise the promise resolves true once every module's
        /// CustomInit has resolved.
        /// </summary>
        public static IPromise<bool> Pull()
        {
            var json = new JSONObject();
            var array = new JSONArray();
            foreach (string key in modules.Keys)
            {
                array.Add(key);
            }
            json.Add("containers_id",array);
            return RequestHandler.Post(PullRoute, json).Then(response =>
            {
                var data = response.Data;
                if (!data.Has("custom_user_data")) return Promise<bool>.Rejected(new Exception("No Custom User Data"));
                Init(data["custom_user_data"].AsObject);
                var toWait = new List<IPromise<bool>>();
                foreach (DataSaveModule module in modules.Values)
                {
                    toWait.Add(module.CustomInit());
                }

                return Promise<bool>.All(toWait).Then((results =>
                {
                    return true;
                }));
                
            });
        }
        
        /// <summary>
        /// The local cache is written before the request, so it is updated even if the post fails.
        /// </summary>
        public static IPromise<APIResponse> Push()
        {
            Cache();
            var json = new JSONObject
            {
                {"custom_user_data", ToJSON()}
            };

            return RequestHandler.Post(PushRoute, json);
        }

        public static IPromise<APIResponse> Push(string key)
        {
            return Push(new string[]{key});
        }

        /// <summary>
        /// Keys that are not registered are skipped both in caching and in the request body.
        /// </summary>
        public static IPromise<APIResponse> Push(string[] keys)
        {
            Cache(keys);
            var json = new JSONObject
            {
                {"custom_user_data", ToJSON(keys)}
            };

            return RequestHandler.Post(PushRoute, json);
        }

        public static void Reset(string key)
        {
            if (modules.TryGetValue(key, out var module))
            {
                module.Reset();
            }
        }

        /// <summary>
        /// For example, the key "score" gives "USER_DATA_score".
        /// </summary>
        public static string GetCacheKey(string key)
        {
            return KEY_CACHE + "_" + key;
        }
        
        public static void Cache()
        {
            foreach (var module in modules)
            {
                module.Value.Cache(GetCacheKey(module.Key));
            }
        }

        /// <summary>
        /// The key is found by searching for the module instance; an unregistered module is
        /// ignored, and only the first matching entry is cached.
        /// </summary>
        public static void Cache(DataSaveModule module)
        {
            if (!modules.ContainsValue(module))
            {
                return;
            }

            
            foreach (var moduleEntry in modules)
            {
                if (!moduleEntry.Value.Equals(module)) continue;
                moduleEntry.Value.Cache(GetCacheKey(moduleEntry.Key));
                break;
            }
            
        }

        public static void Cache(string key)
        {
            if (!modules.ContainsKey(key))
            {
                return;
            }

            modules[key].Cache(GetCacheKey(key));
        }

        public static void Cache(string[] keys)
        {
            foreach (var key in keys)
            {
                Cache(key);
            }
        }

        /// <summary>
        /// forceReset is passed to each module's Restore unchanged.
        /// </summary>
        public static void RestoreFromCache(bool forceReset=false)
        {
            foreach (var key in modules.Keys)
            {
                RestoreFromCache(key, forceReset);
            }
        }

        public static void RestoreFromCache(string key, bool forceReset=false)
        {
            if (modules.ContainsKey(key))
            {
                modules[key].Restore(GetCacheKey(key), forceReset);
            }
        }

        /// <summary>
        /// Server keys with no registered module are ignored; each matching module is reset before
        /// Init so no stale fields survive. Modules absent from the response keep their state but
        /// are still re-cached.
        /// </summary>
        private static void Init(JSONObject json)
        {
            foreach (var key in json.Keys)
            {
                if (!modules.ContainsKey(key))
                {
                    continue;
                }
                
                modules[key].Reset();
                modules[key].Init(json[key].AsObject);
            }
            Cache();
        }

        private static JSONObject ToJSON()
        {
            var json = new JSONObject();
            foreach (var module in modules)
            {
                json.Add(module.Key,module.Value.ToJSON());
            }
            return json;
        }

        private static JSONObject ToJSON(string[] keys)
        {
            var json = new JSONObject();
            foreach (var key in keys)
            {
                if (!modules.ContainsKey(key))
                {
                    continue;
                }
                json.Add(key,modules[key].ToJSON());
            }
            return json;
        }
    }
}
