/*
 * Loads the hub scene for the chosen orientation when the button is clicked. LANDSCAPE loads the
 * Landscape scene, and every other value of _choosenHub falls back to Portrait.
 */
using AlreNor.Template;
using AlreNor.Tools.Unity;
using UnityEngine;

namespace AlreNor.Hub
{
    public class HubAccessBehaviour : MonoBehaviour
    {
        [SerializeField] private SceneField Landscape;
        [SerializeField] private SceneField Portrait;
        [SerializeField] private HUB_CHOOSED _choosenHub;

        public void ClickOnButton()
        {
            var sceneToLoad = Portrait;
            if (_choosenHub == HUB_CHOOSED.LANDSCAPE)
            {
                sceneToLoad = Landscape;
            }

            ASceneController.LoadSceneAsync( sceneToLoad);
        }
    }
}
