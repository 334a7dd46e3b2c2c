/*
 * Holds the loaded asset bundles by name and the manifest, and runs the load operations: each frame it
 * updates those in progress and drops the ones whose Update returns false. Bundles come through
 * Media.GetAssetBundle, so a bundle URL ends with its version.
 */
using System;
using System.Collections.Generic;
using AlreNor.Services.DevTools;
using UnityEngine;

namespace AlreNor.Tools.AssetBundles
{
    public class AssetBundleManager : MonoBehaviour
    {
        static AssetBundleManager s_Instance;
        static readonly Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
        static readonly Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
        static readonly List<AssetBundleLoadOperation> m_InProgressOperations = new List<AssetBundleLoadOperation>();

        public static AssetBundleManifest AssetBundleManifestObject { get; set; }

        /// <summary>
        /// Loads the bundle at url and keeps it under assetBundleName, or keeps the error
        /// </summary>
        public static void LoadAssetBundle(string assetBundleName, string url)
        {
            m_DownloadingErrors.Remove(assetBundleName);
            Media.GetAssetBundle(url)
                .Then(bundle => { m_LoadedAssetBundles[assetBundleName] = new LoadedAssetBundle(bundle); })
                .Catch(error => { m_DownloadingErrors[assetBundleName] = error.Message; });
        }

        public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
        {
            LoadedAssetBundle bundle;
            m_DownloadingErrors.TryGetValue(assetBundleName, out error);
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
            return bundle;
        }

        /// <summary>
        /// Loads the manifest bundle at url; the operation stores its manifest in AssetBundleManifestObject
        /// </summary>
        public static AssetBundleLoadManifestOperation Initialize(string manifestAssetBundleName, string url)
        {
            LoadAssetBundle(manifestAssetBundleName, url);
            return Run(new AssetBundleLoadManifestOperation(manifestAssetBundleName, "AssetBundleManifest", typeof(AssetBundleManifest)));
        }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            return Run(new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type));
        }

        static T Run<T>(T operation) where T : AssetBundleLoadOperation
        {
            if (s_Instance == null)
            {
                s_Instance = new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
                DontDestroyOnLoad(s_Instance.gameObject);
            }
            m_InProgressOperations.Add(operation);
            return operation;
        }

        void Update()
        {
            for (int i = 0; i < m_InProgressOperations.Count;)
            {
                if (m_InProgressOperations[i].Update())
                    i++;
                else
                    m_InProgressOperations.RemoveAt(i);
            }
        }
    }
}
