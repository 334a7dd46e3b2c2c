/*
 * Stands in for a bundle load by wrapping an object already at hand. IsDone is true from the start
 * and Update returns false, so a coroutine yielding it continues at once.
 */
using UnityEngine;

namespace AlreNor.Tools.AssetBundles
{
    public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
    {
        Object m_SimulatedObject;

        public AssetBundleLoadAssetOperationSimulation(Object simulatedObject)
        {
            m_SimulatedObject = simulatedObject;
        }

        public override T GetAsset<T>()
        {
            // The as cast returns null when the wrapped object is not a T.
            return m_SimulatedObject as T;
        }

        public override bool Update()
        {
            return false;
        }

        public override bool IsDone()
        {
            return true;
        }
    }
}
