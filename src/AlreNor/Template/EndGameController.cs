/*
 * End-of-game page: once the page manager initialises it, its two buttons send the player back to
 * the game or home.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template
{
    public class EndGameController : APageController
    {
        [SerializeField] private Button replayButton;
        [SerializeField] private Button homeButton;

        protected override void AfterInit()
        {
            replayButton.onClick.AddListener(pageManager.DisplayGame);
            homeButton.onClick.AddListener(pageManager.DisplayHome);
        }
    }
}
