using UnityEngine;

namespace AlreNor.Services.GameTools.Pooling {
    public abstract class PoolObject : MonoBehaviour {
        public bool IsSpawned { get; internal set; }

        internal string TypeKey;

        public void Despawn() {
            // ReSharper disable once Unity.InefficientPropertyAccess
            PoolingManager.Instance.Despawn(this);
        }

        /// <summary>
        /// Use instead of OnEnable when Spawning the object
        /// </summary>
        public abstract void AfterSpawn();

        /// <summary>
        /// Use instead of OnDisable when Despawning the object
        /// </summary>
        public abstract void BeforeDespawn();
    }
}
