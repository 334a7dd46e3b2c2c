/*
 * Loads an AssetBundleManifest through the full load operation. Once the request completes, it
 * stores the manifest in AssetBundleManager.AssetBundleManifestObject; Update returns true while
 * loading continues and false when it is done.
 */
using System;
using UnityEngine;

namespace AlreNor.Tools.AssetBundles
{
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
    {
        public AssetBundleLoadManifestOperation(string bundleName, string assetName, Type type) : base(bundleName, assetName, type)
        {
        }

        /// <summary>
        /// Load the bundle asset async
        /// </summary>
        /// <returns></returns>
        public override bool Update()
        {
            base.Update();

            // Until a request exists and reports isDone, Update keeps returning true and the
            // manifest is not stored.
            if (m_Request != null && m_Request.isDone)
            {
                AssetBundleManager.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
                return false;
            }
            else
                return true;
        }
    }
}
