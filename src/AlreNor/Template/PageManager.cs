/*
 * Switches between the menu, game and end-game canvases. Start gives each controller a reference
 * to this manager and then shows the menu. Each Display method records the page in status,
 * activates one canvas and deactivates the other two, so after any of them Status names the
 * visible page.
 */
using AlreNor.Template;
using UnityEngine;


namespace AlreNor.Template
{
    public class PageManager : MonoBehaviour
    {
        [SerializeField]
        private MenuController canvasMenu;
        [SerializeField]
        private GameController canvasGame;
        [SerializeField]
        private EndGameController canvasEndGame;

        private PAGE_STATUS status;
        public PAGE_STATUS Status
        {
            get { return status; }
        }

        protected virtual void Start()
        {
            // All three controllers are initialised before any canvas is toggled; DisplayHome then
            // leaves only the menu active.
            canvasMenu.Init(this);
            canvasGame.Init(this);
            canvasEndGame.Init(this);

            DisplayHome();
        }

        /// <summary>
        /// These methods are virtual. An override should still set status and toggle all three
        /// canvases, so that Status keeps matching what is shown.
        /// </summary>
        public virtual void DisplayHome()
        {
            this.status = PAGE_STATUS.MENU;
            this.canvasMenu.gameObject.SetActive(true);
            this.canvasGame.gameObject.SetActive(false);
            this.canvasEndGame.gameObject.SetActive(false);
        }

        public virtual void DisplayGame()
        {
            this.status = PAGE_STATUS.GAME;
            this.canvasGame.gameObject.SetActive(true);
            this.canvasMenu.gameObject.SetActive(false);
            this.canvasEndGame.gameObject.SetActive(false);
        }

        public virtual void DisplayEndGame()
        {
            this.status = PAGE_STATUS.ENDGAME;
            this.canvasEndGame.gameObject.SetActive(true);
            this.canvasMenu.gameObject.SetActive(false);
            this.canvasGame.gameObject.SetActive(false);
        }
    }
}
