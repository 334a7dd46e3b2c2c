using UnityEngine;

namespace AlreNor.Template
{
    /// <summary>
    /// One of the canvases the PageManager switches; its buttons call the page manager back.
    /// </summary>
    public abstract class APageController : MonoBehaviour
    {
        protected PageManager pageManager;

        public void Init(PageManager manager)
        {
            pageManager = manager;
            AfterInit();
        }

        protected abstract void AfterInit();
    }
}
