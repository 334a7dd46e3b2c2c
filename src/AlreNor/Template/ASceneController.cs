using System;
using RSG;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlreNor.Template
{
    /// <summary>
    /// The controller at the root of a scene that opens over the current one (the hub).
    /// </summary>
    public abstract class ASceneController : MonoBehaviour
    {
        public abstract void InitScene();

        /// <summary>
        /// Loads the scene additively, finds its controller among the scene's root objects and starts it.
        /// </summary>
        public static IPromise<ASceneController> LoadSceneAsync(string sceneName)
        {
            var promise = new Promise<ASceneController>();
            SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive).completed += res =>
            {
                // The scene just loaded is the last one; a copy opened before may still be loaded.
                var scene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
                foreach (var root in scene.GetRootGameObjects())
                {
                    var controller = root.GetComponent<ASceneController>();
                    if (controller == null) continue;
                    controller.InitScene();
                    promise.Resolve(controller);
                    return;
                }
                promise.Reject(new Exception("No scene controller in " + sceneName));
            };
            return promise;
        }
    }
}
