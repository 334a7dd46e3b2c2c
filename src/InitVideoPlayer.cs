/*
 * Loads the scene "CrossPromoMediasPrefabScene" by name, replacing the current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InitVideoPlayer : MonoBehaviour
{

    public void NextScene()
    {
        SceneManager.LoadScene("CrossPromoMediasPrefabScene");
    }
}
