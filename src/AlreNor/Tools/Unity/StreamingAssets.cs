using AlreNor.Libs.JSON;
using AlreNor.Services.GamingCloud;
using RSG;
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using System.Collections;

namespace AlreNor.Tools.Unity
{
    public static class StreamingAssets
    {
        /// <summary>
        /// Gets the content of the StreamingAsset file located in 'pathInStreamingAsset'.
        /// May receive by default the environment to use when gathering the specified file.
        /// </summary>
        /// <param name="pathInStreamingAsset"></param>
        /// <param name="environment"></param>
        /// <returns>File content</returns>
        public static IPromise<string> GetFile(string pathInStreamingAsset, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            Promise<string> promise = new Promise<string>();
            MainThreadExecutor.ExecuteCoroutine(CoroutineLoadFile(pathInStreamingAsset, promise, environment));

            return promise;
        }
        static IEnumerator CoroutineLoadFile(string path, Promise<string> promise, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            path = GetStreamingAssetPath(path, environment);
            string filePath = UnityEngine.Application.streamingAssetsPath + "/" + path;

            string content;
            // On android the File stream doesn't work in StreamingAssets > Use UnityWebRequest
            if (filePath.Contains("://"))
            {
                UnityWebRequest www = UnityWebRequest.Get(filePath);
                yield return www.SendWebRequest();
                if (www.isNetworkError)
                {
                    promise.Reject(new Exception("Cannot find " + filePath + "."));
                    yield break;
                }

                content = www.downloadHandler.text;
            }
            // Otherwise read the file directly
            else
            {
                // If the file exists, read its content
                if (File.Exists(filePath))
                {
                    content = File.ReadAllText(filePath);
                }
                else
                {
                    promise.Reject(new Exception("Cannot find " + filePath + "."));
                    yield break;
                }
            }

            promise.Resolve(content);
        }

        /// <summary>
        /// Get an AssetBundle located in 'pathInStreamingAsset' (StreamingAsset folder).
        /// </summary>
        /// <param name="pathInStreamingAsset"></param>
        /// <returns>AssetBundle</returns>
        public static IPromise<AssetBundle> GetAssetBundle(string pathInStreamingAsset)
        {
            Promise<AssetBundle> promise = new Promise<AssetBundle>();
            MainThreadExecutor.ExecuteCoroutine(CoroutineLoadAssetBundle(pathInStreamingAsset, promise));

            return promise;
        }
        static IEnumerator CoroutineLoadAssetBundle(string path, Promise<AssetBundle> promise)
        {
            string filePath = "file://" + UnityEngine.Application.streamingAssetsPath + "/" + path;
            // On android the streaming assets path is already a URL
            if (UnityEngine.Application.streamingAssetsPath.Contains("://"))
            {
                filePath = UnityEngine.Application.streamingAssetsPath + "/" + path;
            }

            // Start a download of the given URL
            WWW req = new WWW(filePath);

            // Wait for download to complete
            yield return req;

            if (req.error != null)
            {
                promise.Reject(new Exception(req.error));
                yield break;
            }

            promise.Resolve(req.assetBundle);
        }

        public static void WriteFile(string path, string content, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            path = GetStreamingAssetPath(path, environment);
            string filePath = UnityEngine.Application.streamingAssetsPath + "/" + path;

            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllText(filePath, content);
        }

        /// <summary>
        /// Get a JSONArray containing the list of JSONObject.
        /// May receive by default the environment to use when gathering the specified file.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="environment"></param>
        /// <returns>JSONArray</returns>

        public static IPromise<JSONArray> GetArray(string path, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            return GetFile(path, environment)
                .Then(jsonString => { return JSON.Parse(jsonString).AsArray; })
                .Catch(error => { return Promise<JSONArray>.Rejected(error); });
        }

        /// <summary>
        /// Get the first item of a JSONArray containing the list of JSONObject.
        /// May receive by default the environment to use when gathering the specified file.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="environment"></param>
        /// <returns>JSONObject</returns>
        public static IPromise<JSONObject> GetObject(string path, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            return GetArray(path, environment)
                .Then(jsonArray =>
                {
                    if (jsonArray == null || jsonArray.Count == 0)
                    {
                        return null;
                    }

                    return jsonArray[0].AsObject;
                });
        }
        /// <summary>
        /// Write a JSONArray at the path inside StreamingAsset folder.
        /// May receive by default the environment to use when writing the specified file.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="json"></param>
        /// <param name="environment"></param>
        /// <returns>void</returns>
        public static void SaveArray(string path, JSONArray json, WorkspaceSettings.ENVIRONMENT? environment = null) {
            WriteFile(path, json, environment);
        }
        public static void SaveObject(string path, JSONObject json, WorkspaceSettings.ENVIRONMENT? environment = null) {
            JSONArray array = new JSONArray();
            array.Add(json);
            SaveArray(path, array, environment);
        }

        public static void RemoveFile(string path, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            path = GetStreamingAssetPath(path, environment);
            string filePath = UnityEngine.Application.streamingAssetsPath + "/" + path;

            // Destroy the file if it exists
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Gets a streaming asset path by it name and optional by the environment to use.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="environment"></param>
        /// <returns>path with prefix (if needed by the environment)</returns>
        private static string GetStreamingAssetPath(string path, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            // Do not prefix those patterns
            if (!path.Contains("/") && "workspace_settings.json" != path)
            {
                if (environment == null)
                {
                    environment = WorkspaceSettings.GetEnvironment();
                }
                if (environment != WorkspaceSettings.ENVIRONMENT.PRODUCTION)
                {
                    path = environment + "_" + path;
                }
            }

            return path;
        }
    }
}
