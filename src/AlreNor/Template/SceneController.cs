/*
 * Opens and closes a scene's UI through animator triggers. InitScene removes the scene's own
 * camera, points the loader video at the main camera, enables the hub page controller and plays
 * Open. Close plays the Close trigger and destroys this object 0.7 seconds later.
 */
using AlreNor.Hub;
using AlreNor.Template;
using AlreNor.Tools.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = System.Object;

namespace AlreNor.Template
{
    public class SceneController : ASceneController
    {
        [SerializeField] private Camera SceneCamera;
        [SerializeField] private Canvas[] canvases;
        
        [SerializeField] private Animator anim;
        [SerializeField] private VideoPlayer loaderPlayer;
        [SerializeField] private HubPageController hubPageContoller;
        
        public override void InitScene()
        {
            Destroy(SceneCamera.gameObject);
            loaderPlayer.targetCamera = Camera.main;
            hubPageContoller.enabled = true;
            Open();
        }

        protected void Open()
        {
            anim.SetTrigger("Open");
        }
        public void Close()
        {
            anim.SetTrigger("Close");
            AlreNor.Services.DevTools.Sequence.Run(() =>
            {
                // This Unity null check stops the delayed call from destroying an object that is
                // already gone, for example one whose scene was unloaded within the 0.7 seconds.
                if (!this)
                    return;
                Destroy(gameObject);
            }, 0.7f);
        }
    }
}
