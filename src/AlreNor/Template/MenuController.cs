/*
 * Menu page whose play button asks the page manager to show the game page.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template
{
    public class MenuController : APageController
    {
        [SerializeField] private Button playButton;

        protected override void AfterInit()
        {
            playButton.onClick.AddListener(pageManager.DisplayGame);
        }
    }
}
