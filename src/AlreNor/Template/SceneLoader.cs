/*
 * Loads the AlreNorHUB scene additively on Start, keeping the current scene loaded. Once loading
 * completes, the scene's controller is started (ASceneController.LoadSceneAsync).
 */
using UnityEngine;

namespace AlreNor.Template
{
    public class SceneLoader : MonoBehaviour {

        private void Start()
        {
            ASceneController.LoadSceneAsync("AlreNorHUB");
        }
    }
}
