/*
 * Loads JSON data for a route from the cache, a local StreamingAssets file or the network, and
 * hands it back as promises. GetList and GetOne go through GetData, which returns a list of
 * JSONBasedClass items; GetJSONArray does the same for raw arrays and GetMap for string-keyed
 * dictionaries. Each reads DataCache first and then starts the network request through
 * GetInternetArray or GetInternetObject. It then answers with an expired cache entry or the local
 * file if one exists, and otherwise with the network result. Network results are written back to
 * DataCache under the cache key, and with poolRequest a request whose host cannot be resolved is
 * parked for FlushRequestsPool.
 */
using RSG;
using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using UnityEngine;
using AlreNor.Services.DevTools.Cache;

namespace AlreNor.Services.DevTools
{

    /// <summary>
    /// DataLoader
    /// This class could help to load data from different source (cache, local file or internet)
    /// Cached data is returned when available, otherwise the local file or the internet result
    /// </summary>
    public static class DataLoader
    {
        /// <summary>
        /// Shared by every call: it receives requests that failed host resolution while poolRequest
        /// was set, and it is flushed before any request made with poolRequest.
        /// </summary>
        private static readonly RequestsPool REQUESTS_POOL = new RequestsPool();

        

        /// <summary>
        /// Get a list of Data
        /// </summary>
        /// <param name="route">internet route use to query information</param>
        /// <param name="dataKey">route results ref</param>
        /// <param name="parameters">parameters send to route</param>
        /// <param name="cacheKey">cache identifier</param>
        /// <param name="useAppSlug"></param>
        /// <param name="pathInStreamingAssets">local file ref (for offline use)</param>
        /// <param name="adminUse">Use as admin</param>
        /// <param name="poolRequest">flush pending requests first and keep this one for later if the host cannot be resolved</param>
        /// <param name="forceReset">Don't use cache nor local file and force a new internet call (the result is still cached)</param>
        public static IPromise<List<T>> GetList<T>(
            string route, string dataKey,
            JSONObject parameters = null,
            string cacheKey = null, bool useAppSlug = true,
            string pathInStreamingAssets = null,
            bool adminUse = false, bool poolRequest = false,
            bool forceReset = false, bool needSDKInitialized = true,
            FormFile file = null,
            int nbCacheTime = 3,
            Cache.TIME_UNIT timeUnit = Cache.TIME_UNIT.Hours,
            WorkspaceSettings.ENVIRONMENT? environment = null)
            where T : JSONBasedClass, new()
        {
            // isList true means the response must carry an array under dataKey; GetInternetArray
            // throws when dataKey is null.
            return GetData<T>(route, dataKey, parameters, cacheKey, useAppSlug, true,
                pathInStreamingAssets, adminUse, poolRequest, forceReset, needSDKInitialized, file, nbCacheTime, timeUnit, environment);
        }

        /// <summary>
        /// Get one Data
        /// </summary>
        public static IPromise<T> GetOne<T>(
            string route, string dataKey,
            JSONObject parameters = null,
            string cacheKey = null, bool useAppSlug = true,
            string pathInStreamingAssets = null,
            bool adminUse = false, bool poolRequest = false,
            bool forceReset = false, bool needSDKInitialized = true,
            FormFile file = null,
            int nbCacheTime = 3,
            Cache.TIME_UNIT timeUnit = Cache.TIME_UNIT.Hours,
            WorkspaceSettings.ENVIRONMENT? environment = null)
            where T : JSONBasedClass, new()
        {
            // isList false makes GetInternetArray wrap one object (under dataKey, or the whole
            // response data when dataKey is null) into a one-element array; only the first item is
            // kept, and an empty list resolves to null.
            return GetData<T>(route, dataKey, parameters, cacheKey, useAppSlug, false,
                    pathInStreamingAssets, adminUse, poolRequest, forceReset, needSDKInitialized, file, nbCacheTime, timeUnit, environment)
                .Then(list => list.Count > 0 ? list[0] : null);
        }

        /// <summary>
        /// Same source order as GetData but keeps the raw JSONArray, with no conversion to typed
        /// items and no merge with cached items. isList is passed as true, so dataKey must name an
        /// array in the response.
        /// </summary>
        public static IPromise<JSONArray> GetJSONArray(
            string route, string dataKey,
            JSONObject parameters = null,
            string cacheKey = null, bool useAppSlug = true,
            string pathInStreamingAssets = null,
            bool adminUse = false, bool poolRequest = false,
            bool forceReset = false, bool needSDKInitialized = true,
            FormFile file = null,
            int nbCacheTime = 3,
            Cache.TIME_UNIT timeUnit = Cache.TIME_UNIT.Hours,
            WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            CachedData cachedData = null;
            // forceReset skips the cache read, so cachedData stays null and the expired-entry
            // shortcut below cannot fire either.
            if (cacheKey != null && !forceReset)
            {
                DataCache.GetJSONArray(cacheKey, out cachedData, environment: environment);
                // A valid entry answers at once and no network request is made.
                if (cachedData != null && cachedData.IsValid())
                {
                    return Promise<JSONArray>.Resolved(cachedData.GetJSONArray());
                }
            }

            bool cachedInternetData = false;
            JSONArray dataArray = null;
            // The request is issued here, before the expired-entry and local-file checks below, so
            // it still runs and refreshes the cache when one of those answers the caller.
            IPromise<JSONArray> internetPromise = GetInternetArray(route, dataKey, parameters, useAppSlug, true, adminUse,
                    poolRequest, needSDKInitialized, file)
                .Then(jsonArray =>
                {
                    dataArray = jsonArray;
                    Debug.Log(dataArray);
                    if (cacheKey != null)
                    {
                        DataCache.CacheJSONArray(cacheKey, dataArray, nbCacheTime, timeUnit, environment: environment);
                    }

                    // Records that the cache already holds the network result, so the final step
                    // does not write over it.
                    cachedInternetData = true;
                    return jsonArray;
                });

            // Expired entry: it is returned immediately, and the request started above replaces it
            // in the cache when it completes.
            if (cachedData != null && !cachedData.IsValid())
            {
                return Promise<JSONArray>.Resolved(cachedData.GetJSONArray());
            }

            // With a StreamingAssets path and no forceReset, the local file is tried first; a null
            // result or a read error falls back to the network promise.
            IPromise<JSONArray> getDataFunction = pathInStreamingAssets != null && !forceReset ?
                StreamingAssets.GetArray(pathInStreamingAssets, environment)
                    .Then(jsonArray => jsonArray == null ? internetPromise : Promise<JSONArray>.Resolved(jsonArray))
                    .Catch(error => internetPromise) :
                internetPromise;

            return getDataFunction
                .Then(jsonArray =>
                {
                    // When the network callback has already run, its data is returned as it is.
                    if (dataArray != null) return dataArray;

                    dataArray = jsonArray;
                    // Local-file data is cached only if the network has not cached its own result.
                    // For example, if the file resolves first, the cache gets the file data, and
                    // the network result written later replaces it.
                    if (cacheKey != null && !cachedInternetData)
                    {
                        DataCache.CacheJSONArray(cacheKey, dataArray, nbCacheTime, timeUnit, environment: environment);
                    }
                    return dataArray;
                })
                .Catch(Promise<JSONArray>.Rejected);
        }

        #region Internal feature

        /// <summary>
        /// Get a list of Data
        /// </summary>
        /// <param name="route">internet route use to query information</param>
        /// <param name="dataKey">route results ref</param>
        /// <param name="parameters">parameters send to route</param>
        /// <param name="cacheKey">cache identifier</param>
        /// <param name="useAppSlug"></param>
        /// <param name="pathInStreamingAssets">local file ref (for offline use)</param>
        /// <param name="isList">route result are from a list</param>
        /// <param name="adminUse">Use as admin</param>
        /// <param name="poolRequest">flush pending requests first and keep this one for later if the host cannot be resolved</param>
        /// <param name="forceReset">Don't use cache nor local file and force a new internet call (the result is still cached)</param>
        private static IPromise<List<T>> GetData<T>(
            string route, string dataKey,
            JSONObject parameters = null,
            string cacheKey = null, bool useAppSlug = true,
            bool isList = true,
            string pathInStreamingAssets = null,
            bool adminUse = false, bool poolRequest = false,
            bool forceReset = false, bool needSDKInitialized = true,
            FormFile file = null,
            int nbCacheTime = 3,
            Cache.TIME_UNIT timeUnit = Cache.TIME_UNIT.Hours,
            WorkspaceSettings.ENVIRONMENT? environment = null)
            where T : JSONBasedClass, new()
        {
            CachedData cachedData = null;
            if (cacheKey != null && !forceReset)
            {
                // The cache is read through DataCache.GetList; a valid entry is converted to the
                // typed list and returned without any request.
                DataCache.GetList<T>(cacheKey, out cachedData, environment: environment);
                if (cachedData != null && cachedData.IsValid())
                {
                    return Promise<List<T>>.Resolved(cachedData.ConvertToList<T>());
                }
            }

            bool cachedInternetData = false;
            List<T> dataList = null;
            // As in GetJSONArray, the request starts now. Its callback converts the array into
            // typed items and, when a cache key is given, merges them with the cache before
            // saving.
            IPromise<JSONArray> internetPromise = GetInternetArray(route, dataKey, parameters, useAppSlug, isList, adminUse,
                    poolRequest, needSDKInitialized, file)
                .Then(jsonArray =>
                {
                    dataList = jsonArray.ConvertIntoList<T>();
                    if (cacheKey != null)
                    {
                        CachedData currentCache = null;
                        // The entry is read as it stands when the response arrives; no IsValid
                        // call is made here, so an expired entry is still used for the merge.
                        DataCache.GetJSONArray(cacheKey, out currentCache, environment: environment);
                        if (currentCache != null)
                        {
                            List<T> currentCacheList = currentCache.ConvertToList<T>();
                            // For each new item, the first cached item for which IsSame holds is
                            // updated from it and takes its slot. For example, new [A', B] against
                            // cached [A] gives [A updated from A', B]. Null items on either side
                            // are skipped, and the cost is new count times cached count.
                            for (int newDataInd = 0; newDataInd < dataList.Count; newDataInd++)
                            {
                                T newData = dataList[newDataInd];
                                if (newData == null) continue;
                                foreach (T cachedItem in currentCacheList)
                                {
                                    if (cachedItem == null) continue;
                                    if (!newData.IsSame(cachedItem)) continue;

                                    cachedItem.Update(newData);
                                    dataList[newDataInd] = cachedItem;
                                    break;
                                }
                            }
                        }

                        // Saves the merged list with a lifetime of nbCacheTime in timeUnit, which
                        // is 3 hours by default.
                        DataCache.CacheList(cacheKey, dataList, nbCacheTime, timeUnit, environment: environment);
                    }

                    cachedInternetData = true;
                    return jsonArray;
                });

            // Expired entry: it is returned at once, while the request refreshes the cache in the
            // background.
            if (cachedData != null && !cachedData.IsValid())
            {
                return Promise<List<T>>.Resolved(cachedData.ConvertToList<T>());
            }
            
            IPromise<JSONArray> getDataFunction = pathInStreamingAssets != null && !forceReset ?
                StreamingAssets.GetArray(pathInStreamingAssets, environment)
                    .Then(jsonArray => jsonArray == null ? internetPromise : Promise<JSONArray>.Resolved(jsonArray))
                    .Catch(error => internetPromise) :
                internetPromise;

            return getDataFunction
                .Then(jsonArray =>
                {
                    // A non-null dataList means the network callback ran first, so its merged list
                    // is returned instead of converting the array again.
                    if (dataList != null) return dataList;

                    dataList = jsonArray.ConvertIntoList<T>();
                    if (cacheKey != null && !cachedInternetData)
                    {
                        DataCache.CacheList(cacheKey, dataList, nbCacheTime, timeUnit, environment: environment);
                    }
                    return dataList;
                })
                .Catch(Promise<List<T>>.Rejected);
        }
        
        
        /// <summary>
        /// Dictionary counterpart of GetData, fed by GetInternetObject. It takes no file, does not
        /// merge with earlier cached items and has no expired-entry branch.
        /// </summary>
        public static IPromise<Dictionary<string, T>> GetMap<T>(
            string route, string dataKey,
            JSONObject parameters = null,
            string cacheKey = null, bool useAppSlug = true,
            string pathInStreamingAssets = null,
            bool adminUse = false, bool poolRequest = false, bool needSDKInitialized = true,
            bool forceReset = false,
            int nbCacheTime = 3,
            Cache.TIME_UNIT timeUnit = Cache.TIME_UNIT.Hours,
            WorkspaceSettings.ENVIRONMENT? environment = null)
            where T : JSONBasedClass, new()
        {
            if (cacheKey != null && !forceReset)
            {
                var cachedData = DataCache.GetDictionary<T>(cacheKey, environment: environment);
                // Any non-null cached dictionary is returned; no IsValid check is made here.
                if (cachedData != null)
                {
                    return Promise<Dictionary<string, T>>.Resolved(cachedData);
                }
            }

            bool cachedInternetData = false;
            // The request starts now; its callback converts and caches the dictionary and sets the
            // flag read by the final step.
            IPromise<JSONObject> internetPromise = GetInternetObject(route, dataKey, parameters, useAppSlug, adminUse, poolRequest, needSDKInitialized)
                .Then(jsonObject =>
                {
                    var dico = jsonObject.ConvertIntoDictionary<T>();
                    if (cacheKey != null)
                    {
                        DataCache.CacheDictionary(cacheKey, dico, nbCacheTime, timeUnit, environment: environment);
                    }
                    
                    cachedInternetData = true;
                    return jsonObject;
                });
            
            IPromise<JSONObject> getDataFunction = pathInStreamingAssets != null && !forceReset ?
                StreamingAssets.GetObject(pathInStreamingAssets, environment)
                    .Then(jsonNode =>
                    {
                        // A missing file, or a root that is not an object, falls back to the
                        // network promise.
                        if (jsonNode == null || jsonNode.AsObject == null)
                        {
                            return internetPromise;
                        }
                        return Promise<JSONObject>.Resolved(jsonNode.AsObject);
                    })
                    .Catch(err => internetPromise) :
                internetPromise;

            return getDataFunction
                .Then(jsonObject =>
                {
                    // When the network result is already cached, the dictionary is read back from
                    // the cache instead of being converted again. Otherwise the local-file object
                    // is converted and then cached.
                    Dictionary<string, T> retDico = cacheKey != null && cachedInternetData ? DataCache.GetDictionary<T>(cacheKey, environment: environment) : jsonObject.ConvertIntoDictionary<T>();
                    if (cacheKey != null && !cachedInternetData)
                    {
                        DataCache.CacheDictionary(cacheKey, retDico, nbCacheTime, timeUnit, environment: environment);
                    }

                    return retDico;
                });
        }


        /// <summary>
        /// This will call an api route to get data
        /// </summary>
        /// <param name="route">route of the api</param>
        /// <param name="dataKey">api response key</param>
        /// <param name="parameters"></param>
        /// <param name="useAppSlug"></param>
        /// <param name="isList">indicate if the result are a list</param>
        /// <param name="adminUse"></param>
        /// <param name="poolRequest"></param>
        private static IPromise<JSONArray> GetInternetArray(string route, string dataKey,
            JSONObject parameters = null, bool useAppSlug = true, bool isList = true, bool adminUse = false,
            bool poolRequest = false, bool needSDKInitialized = true, FormFile file = null)
        {
            // With poolRequest, the pool flush must resolve before this request is sent; its
            // boolean value is not examined.
            var poolPromise = poolRequest ? FlushRequestsPool() : Promise<bool>.Resolved(true);
            return poolPromise
                .Then(succeeded =>
                {
                    // Admin requests go through PostAsAdmin, which receives useAppSlug; the plain
                    // Post receives needSDKInitialized instead.
                    return adminUse
                        ? RequestHandler.PostAsAdmin(route, parameters, useAppSlug, file: file)
                        : RequestHandler.Post(route, parameters, needSDKInitialized: needSDKInitialized, file);
                })
                .Then(apiResponse =>
                {
                    JSONArray dataList;
                    if (isList)
                    {
                        // A list result needs dataKey; the throw rejects the promise, and the
                        // Catch below passes the error on.
                        if (dataKey == null) throw new Exception("dataKey should be defined");
                        dataList = apiResponse.Data[dataKey].AsArray;
                    }
                    else
                    {
                        // A single result is wrapped into a one-element array, so GetData handles
                        // lists and single objects the same way.
                        dataList = new JSONArray();
                        dataList.Add(dataKey != null ? apiResponse.Data[dataKey].AsObject : apiResponse.Data);
                    }
                    
                    return dataList;
                })
                .Catch((error) =>
                {
                    // The request is queued only when pooling is on and the message matches this
                    // exact text, and the queued request keeps the route, parameters and app-slug
                    // flag. The error is still passed on, so the caller sees the failure.
                    if (poolRequest && error != null && error.Message == "Cannot resolve destination host")
                        REQUESTS_POOL.AddRequest(new APIRequest(route, parameters, useAppSlug));
                    return Promise<JSONArray>.Rejected(error);
                });
        }


        /// <summary>
        /// Same flow as GetInternetArray, but it resolves to the object under dataKey, or to the
        /// whole response data when dataKey is null.
        /// </summary>
        private static IPromise<JSONObject> GetInternetObject(string route, string dataKey,
            JSONObject parameters = null, bool useAppSlug = true, bool adminUse = false,
            bool poolRequest = false, bool needSDKInitialized = true, FormFile file = null)
        {
            var poolPromise = poolRequest ? FlushRequestsPool() : Promise<bool>.Resolved(true);
            return poolPromise
                .Then(succeeded =>
                {
                    return adminUse
                        ? RequestHandler.PostAsAdmin(route, parameters, useAppSlug, file: file)
                        : RequestHandler.Post(route, parameters, needSDKInitialized: needSDKInitialized, file);
                })
                .Then(apiResponse => dataKey != null ? apiResponse.Data[dataKey].AsObject : apiResponse.Data)
                .Catch((error) =>
                {
                    if (poolRequest && error != null && error.Message == "Cannot resolve destination host")
                        REQUESTS_POOL.AddRequest(new APIRequest(route, parameters, useAppSlug));
                    return Promise<JSONObject>.Rejected(error);
                });
        }

        #endregion
        

        /// <summary>
        /// Flush the request pool
        /// </summary>
        public static IPromise<bool> FlushRequestsPool(bool isSDKInit = false)
            => REQUESTS_POOL.Flush(isSDKInit);
    }
}
