using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace AlreNor.Services.DevTools.SceneNavigation.Unity
{
    public class GoToSceneComponent : MonoBehaviour
    {

        /// <summary>
        /// The target scene name must be added to the build settings
        /// </summary>
        public string TargetSceneName;

        void Start()
        {
            Button button = gameObject.GetComponent<Button>();
            if (button == null)
            {
                button = gameObject.AddComponent<Button>();
            }

            button.onClick.AddListener(() =>
            {
                SceneManager.LoadScene(TargetSceneName);
            });
        }
    }
}
