/*
 * Base class for hub pages. HubPageController calls Init once to hand itself over, and Init then
 * runs the AfterInit hook. OnDisplay and OnClose run when the controller shows or hides the page.
 */
using UnityEngine;

namespace AlreNor.Hub
{
    public abstract class AbstractPage : MonoBehaviour
    {
        protected HubPageController pageController;
        [SerializeField]
        protected GameObject Loader;
        public void Init(HubPageController controller)
        {
            pageController = controller;
            AfterInit();
        }

        public abstract string Name { get; }
        protected virtual void AfterInit()
        {
        }

        public virtual void OnDisplay()
        {
        }

        public virtual void OnClose()
        {
        }
    }
}
