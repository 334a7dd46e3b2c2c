/*
 * Loads the AlreNorHUB scene additively on Start, keeping the current scene loaded. It looks that
 * scene up once loading completes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlreNor.Template
{
    public class SceneLoader : MonoBehaviour {

        private void Start()
        {
            SceneManager.LoadSceneAsync("AlreNorHUB", LoadSceneMode.Additive).completed += (res) =>
            {
                var scene = SceneManager.GetSceneByName("AlreNorHUB");
                var rootNodeCanvas = scene.GetRootGameObjects()[0].transform;
            };
        }
    }
}
