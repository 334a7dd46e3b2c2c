using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.Pooling {
    public class PoolingManager : MonoBehaviour {
        [SerializeField]
        private List<PoolObject> prefabs;

        [SerializeField]
        private List<int> numberNeeded;

        [SerializeField]
        private List<PoolObject> existingObjects;

        private static PoolingManager _instance;
        private Dictionary<string, Queue<PoolObject>> _queues = new Dictionary<string, Queue<PoolObject>>();

        public static PoolingManager Instance {
            get {
                if (_instance == null) {
                    _instance = new GameObject("Pooling").AddComponent<PoolingManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }

        private void Awake() {
            _instance = this;
            //Preload they objects in the manager
            if (prefabs != null) {
                for (int i = 0; i < prefabs.Count; i++) {
                    if (prefabs[i] == null) continue;
                    LoadMultiple(prefabs[i], numberNeeded[i]);
                }
            }

            if (existingObjects != null) {
                foreach (PoolObject po in existingObjects) {
                    if (po == null) continue;
                    po.Despawn();
                }
            }
        }

        public void LoadMultiple(PoolObject poolObject, int number) {
            StartCoroutine(_LoadMultiple(poolObject, number));
        }

        private IEnumerator _LoadMultiple(PoolObject poolObject, int number) {
            for (int i = 0; i < number; i++) {
                Spawn(poolObject, "", true).Despawn();
                // Wait for the next frame
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Spawns a specified Pool Object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Spawn<T>() where T : PoolObject {
            return Spawn<T>(Vector3.zero, Quaternion.identity, transform);
        }

        /// <summary>
        /// Spawns a specified Pool Object at a specified position
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="position"></param>
        /// <returns></returns>
        public T Spawn<T>(Vector3 position) where T : PoolObject {
            return Spawn<T>(position, Quaternion.identity, transform);
        }

        /// <summary>
        /// Spawns a specified Pool Object at a specified position and rotation
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public T Spawn<T>(Vector3 position, Quaternion rotation) where T : PoolObject {
            return Spawn<T>(position, rotation, transform);
        }

        /// <summary>
        /// Spawns a specified Pool Object at a specified position and rotation with a specific parent
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public T Spawn<T>(Vector3 position, Quaternion rotation, Transform parent) where T : PoolObject {
            System.Type type = typeof(T);
            foreach (PoolObject pObject in prefabs) {
                if (type.IsAssignableFrom(pObject.GetType())) {
                    return Spawn<T>(pObject as T, position, rotation, parent);
                }
            }
            Debug.LogError("This type was not specified in the editor. You should use Spawn<T>(T Object) function.");
            return null;
        }

        /// <summary>
        /// Spawns a specified Pool Object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Object"></param>
        /// <param name="key">If you want different object of the same type</param>
        /// <returns></returns>
        public T Spawn<T>(T Object, string key = "", bool forceNew = false) where T : PoolObject {
            return Spawn<T>(Object, Vector3.zero, Quaternion.identity, transform, key, forceNew);
        }

        /// <summary>
        /// Spawns a specified Pool Object at a specified position
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Object"></param>
        /// <param name="position"></param>
        /// <param name="key">If you want different object of the same type</param>
        /// <returns></returns>
        public T Spawn<T>(T Object, Vector3 position, string key = "", bool forceNew = false) where T : PoolObject {
            return Spawn<T>(Object, position, Quaternion.identity, transform, key, forceNew);
        }

        /// <summary>
        /// Spawns a specified Pool Object at a specified position and rotation
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Object"></param>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <param name="key">If you want different object of the same type</param>
        /// <returns></returns>
        public T Spawn<T>(T Object, Vector3 position, Quaternion rotation, string key = "", bool forceNew = false)
            where T : PoolObject {
            return Spawn<T>(Object, position, rotation, transform, key, forceNew);
        }

        /// <summary>
        /// Spawns a specified Pool Object at a specified position and rotation with a specific parent
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Object"></param>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <param name="parent"></param>
        /// <param name="key">If you want different object of the same type</param>
        /// <returns></returns>
        public T Spawn<T>(T Object, Vector3 position, Quaternion rotation, Transform parent, string key = "", bool forceNew = false) where T : PoolObject {
            // Initialize the type queue in the collection if null
            Queue<PoolObject> queue = null;

            string queueKey = Object.GetType() + key;

            if (!forceNew && _queues.TryGetValue(queueKey, out queue) && queue.Count > 0) {
                T obj = null;
                // Lock the queue so other threads can't access it until the lock is freed
                lock (queue) {
                    // In case our object gets destroyed
                    while (queue.Count > 0 && (obj == null || obj.IsSpawned)) {
                        obj = queue.Dequeue() as T;
                    }
                }

                if (obj != null && !obj.IsSpawned) {
                    // Place the object in the specified scene
                    obj.transform.SetParent(null);
                    obj.transform.position = position;
                    obj.transform.rotation = rotation;
                    obj.transform.SetParent(parent);
                    obj.IsSpawned = true;

                    // Call the custom function
                    obj.AfterSpawn();
                    
                    // we have found one
                    return obj;
                }
            }
            
            // Create a new object if no spawnable object was found
            T newObj = GameObject.Instantiate(Object, position, rotation, parent);
            newObj.AfterSpawn();
           
            newObj.TypeKey = key;
            newObj.IsSpawned = true;
            // Return the new object
            return newObj;
        }

        /// <summary>
        /// Despawns the current script object and returns it to the pools
        /// </summary>
        public void Despawn(PoolObject Object) {

            if(Object == null) return;
            
            // Combine the object type and key to retrieve the object queue
            string queueKey = ("" + Object.GetType()) + Object.TypeKey;

            Queue<PoolObject> pool = null;

            if (!_queues.TryGetValue(queueKey, out pool)) {
                pool = new Queue<PoolObject>();
                _queues.Add(queueKey, pool);
            }

            Object.BeforeDespawn();
            AlreNor.Services.DevTools.Sequence // Ensure that it despawns at the end of frame
                .Create() // to discard it if it is still used.
                .AddFrameDelay(1)
                .AddAction(() => {
                    Object.IsSpawned = false;
                    pool.Enqueue(Object);
                })
                .Run();
        }
    }
}
