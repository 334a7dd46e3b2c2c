/*
 * Keeps the splash up for between minDelay and maxDelay seconds while services initialize. Start
 * initializes the SDK, then starts the shop manager, with FillShop as its callback, and the
 * achievement manager on both success and failure. Update polls both managers after minDelay,
 * latching each flag once it turns true. It leaves once both are ready or when maxDelay passes;
 * leaving shows the main menu, starts patching and destroys the splash object.
 */
using Facebook.Unity;
using AlreNor;
using AlreNor.Services.DevTools;
using AlreNor.Services.GameTools;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.Purchasing;

public class SplashManager : MonoBehaviour
{
    public float minDelay = 1;
    public float maxDelay = 5;

    public GameObject mainMenu;

    private bool shopReady;
    private bool achievementsReady;
    void Start()
    {
        delay = 0;

        SDK.InitServices()
            .ThenInMainThread(ok => {
                GameManager.Instance.shopManager.Init(GameManager.Instance.shopManager.FillShop);
                GameManager.Instance.achievementManager.Init();
            })
            .CatchInMainThread(err => {
                GameManager.Instance.shopManager.Init(GameManager.Instance.shopManager.FillShop);
                GameManager.Instance.achievementManager.Init();
                Debug.LogError(err);
            });
    }



    private float delay;
    private void Update() {
        delay += Time.deltaTime;
        // With minDelay 1 and maxDelay 5, nothing is checked before 1s; between 1s and 5s it
        // leaves as soon as both are ready, and at 5s it leaves regardless.
        if(delay < minDelay) return;

        if(delay >= maxDelay) {
            leaveSplash();
        }else{
            if(!shopReady && GameManager.Instance.shopManager.IsReady()) {
                shopReady = true;
            }

            if(!achievementsReady && GameManager.Instance.achievementManager.isReady()) {
                achievementsReady = true;
            }

            if(shopReady && achievementsReady) {
                // FillShop does nothing if Init's callback already filled the shop.
                GameManager.Instance.shopManager.FillShop();
                leaveSplash();
            }
        }
    }

    private void leaveSplash()
    {
        mainMenu.SetActive(true);
        GameManager.Instance.patcher.StartPatching();
        Destroy(gameObject);
    }
}
