using GameAnalyticsSDK;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    [Header("Camera")]
    public Camera camera;

    [Header("Player")]
    public PlayerController playerPrefab;

    public static Vector2 cameraSize = Vector2.zero;

    //Camera properties
    [Range(0, .5f)]
    public float percentageBorderMargin = 0.05f; //5 perc of center

    [Header("Other Management Scripts")]
    public LevelsManager levelManager;
    public UIManager uiManager;
    public AnalyticsManager analyticsManager;
    public ColorChanger colorChanger;
    public AdsManager adsManager;
    public ShopManager shopManager;
    public AchievementManager achievementManager;
    public Patcher patcher;


    private enum BorderPosition { Top, Bot, Left, Right };

    void Awake()
    {
        //Target frame rate
        Application.targetFrameRate = 60;

        //Singleton : Verify if she's the only Instance
        if (Instance == null)
            Instance = this;
        else
        {
            Destroy(this);
            return;
        }

        //Initialize Variables
        SetupCamera();
    }


    void Start()
    {
        EventListenerCenter.Default.SubscribeUntilDestroy(AdsCenter.Notif_Interstitial_Closed, gameObject, (bool val) =>
        {
            Extensions.SetTimeScale(1);
        }, (bool a) => { return true; });
        GameAnalytics.Initialize();
    }

    public void Pause()
    {
        Extensions.SetTimeScale(0);
    }

    public void UnPause()
    {
        Extensions.SetTimeScale(1);
    }

    public void GoHome()
    {
        Extensions.SetTimeScale(1);
        if (PlayerController.player != null)
            Destroy(PlayerController.player.gameObject);
        levelManager.UnloadLevel();
        adsManager.ShowEndGameDisplay().ThenInMainThread(b => { });
    }

    public void SkipLevel()
    {
        Extensions.SetTimeScale(0);
        adsManager.StartRewarded()
            .ThenInMainThread((bool shown) =>
            {
                Extensions.SetTimeScale(1);
                if (!shown)
                    return;
                analyticsManager.SendEnd(true);
                uiManager.ShowEndGame();
            })
            .Catch((System.Exception err) =>
            {
                Extensions.SetTimeScale(1);
            });
    }

    #region File Functions
    [ContextMenu("Setup Camera")]
    void SetupCamera()
    {
        cameraSize.y = camera.orthographicSize * 2;
        cameraSize.x = cameraSize.y * camera.aspect;

        Transform botCameraLimit = camera.transform.Find("CameraLimitsBottom");
        Transform leftCameraLimit = camera.transform.Find("CameraLimitsLeft");
        Transform rightCameraLimit = camera.transform.Find("CameraLimitsRight");

        PlaceGO(botCameraLimit.gameObject, BorderPosition.Bot);
        PlaceGO(leftCameraLimit.gameObject, BorderPosition.Left);
        PlaceGO(rightCameraLimit.gameObject, BorderPosition.Right);
    }

    void PlaceGO(GameObject go, BorderPosition pos)
    {
        Vector2 boxColliderSize = go.GetComponent<SpriteRenderer>().size;

        float finalScale = pos == BorderPosition.Bot || pos == BorderPosition.Top ?
            cameraSize.x / boxColliderSize.x : cameraSize.y / boxColliderSize.y;

        go.transform.SetScale(finalScale);

        float collisionBorder = 0.6f;
        BoxCollider2D collider = go.GetComponent<BoxCollider2D>();
        Vector3 offsetToCamera = Vector3.zero;

        switch (pos)
        {
            case BorderPosition.Top:
                offsetToCamera.y = cameraSize.y / 2;
                collider.offset = new Vector2(0, collisionBorder);
                break;
            case BorderPosition.Bot:
                offsetToCamera.y = -cameraSize.y / 2;
                collider.offset = new Vector2(0, -collisionBorder);
                break;
            case BorderPosition.Right:
                offsetToCamera.x = cameraSize.x / 2;
                collider.offset = new Vector2(collisionBorder, 0);
                break;
            case BorderPosition.Left:
                offsetToCamera.x = -cameraSize.x / 2;
                collider.offset = new Vector2(-collisionBorder, 0);
                break;
        }

        Vector3 finalPosition = camera.transform.position + (offsetToCamera * (1 + percentageBorderMargin));

        go.transform.position = finalPosition;
    }
    #endregion
}
