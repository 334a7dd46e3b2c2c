/*
 * Pairs a loaded AssetBundle with a reference count, which starts at 1 for the load that created
 * it.
 */
using UnityEngine;


namespace AlreNor.Tools.AssetBundles
{
    public class LoadedAssetBundle
    {
        public UnityEngine.AssetBundle m_AssetBundle;
        public int m_ReferencedCount;

        public LoadedAssetBundle(UnityEngine.AssetBundle assetBundle)
        {
            m_AssetBundle = assetBundle;
            m_ReferencedCount = 1;
        }
    }
}
