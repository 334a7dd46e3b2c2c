/*
 * Game page whose end button asks the page manager to show the end-game page.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template
{
    public class GameController : APageController
    {
        [SerializeField] private Button endButton;

        protected override void AfterInit()
        {
            endButton.onClick.AddListener(pageManager.DisplayEndGame);
        }
    }
}
