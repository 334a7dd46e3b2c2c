/*
 * Base classes that let asset bundle loads be yielded from a coroutine. MoveNext returns true
 * while IsDone is false, so the coroutine is resumed again until the load finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace AlreNor.Tools.AssetBundles
{
    /// <summary>
    /// class that helps managing async operations
    /// </summary>
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public abstract bool Update();

        public abstract bool IsDone();

        public object Current
        {
            // Always null, because callers wait on the operation itself rather than on a yielded
            // value.
            get { return null; }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }
    }


    /// <summary>
    /// class that helps managing async operations with asset bundle loading
    /// </summary>
    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }
}
