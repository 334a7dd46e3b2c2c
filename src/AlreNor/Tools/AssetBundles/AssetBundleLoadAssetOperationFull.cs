/*
 * Loads one asset from a bundle the AssetBundleManager holds. Update waits until the bundle is loaded,
 * then asks the bundle for the asset; GetAsset hands it over once that request is done. A bundle that
 * failed to load ends the operation without an asset.
 */
using System;
using UnityEngine;

namespace AlreNor.Tools.AssetBundles
{
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        protected string m_AssetBundleName;
        protected string m_AssetName;
        protected Type m_Type;
        protected string m_DownloadingError;
        protected AssetBundleRequest m_Request;

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, Type type)
        {
            m_AssetBundleName = bundleName;
            m_AssetName = assetName;
            m_Type = type;
        }

        public override T GetAsset<T>()
        {
            if (m_Request != null && m_Request.isDone)
                return m_Request.asset as T;
            return null;
        }

        /// <summary>
        /// Returns true while the bundle is still loading
        /// </summary>
        public override bool Update()
        {
            if (m_Request != null)
                return false;

            LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
            if (bundle == null)
                return m_DownloadingError == null;

            m_Request = bundle.m_AssetBundle.LoadAssetAsync(m_AssetName, m_Type);
            return false;
        }

        public override bool IsDone()
        {
            if (m_Request == null && m_DownloadingError != null)
                return true;

            return m_Request != null && m_Request.isDone;
        }
    }
}
