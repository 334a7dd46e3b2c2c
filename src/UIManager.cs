/*
 * Switches the game's canvases between main menu, play, pause, end of level and shop, and updates
 * the in-game progress bar. ShowEndGame advances the level, resets the camera and unloads the
 * level, chooses the cross-promotion layout and grants level rewards. ResetProgressBar(true) must
 * run before the bar can move, because Update only fills it once the player and finish transforms
 * are cached. Escape steps back one screen and quits when none of those screens is showing.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RSG;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;

public class UIManager : MonoBehaviour
{
    //---[Canvases]
    [Header("Canvases")]
    public GameObject mainMenuCanvas;
    public GameObject inGameCanvas;
    public GameObject pauseCanvas;
    public GameObject endGameCanvas;
    public GameObject shopCanvas;

    //---[Texts]
    [Header("Texts")]
    public TextMeshProUGUI endText;
    public TextMeshProUGUI levelClearedText;

    //---[UI Elements]
    [Header("UI elements")]
    public Image rightArrowImg;
    public Image leftArrowImg;
    public Image progressBar;
    public GameObject pauseButton;

    [Header("Settings buttons")]
    public GameObject[] SettingsButtons;

    [Header("Misc")]
    public Animator skipButtonAnimator;
    public GameObject shopScrollViewBlockerButton;
    /// <summary>
    /// The Animator bool parameter that ShowSkipButton and HideSkipButton set.
    /// </summary>
    private string skipButtonShowKey = "Show";

    [Header("Cross Promo")]
    public GameObject crossPromoObj;
    public GameObject crossPromoVideoObj;
    public GameObject middlePlayButton;
    public GameObject rightPlayButton;
    public GameObject shopButton;
    public GameObject shopButtonNoCrossPromo;
    //---[Var]
    [HideInInspector]
    public bool updateProgressBar = false;
    private Transform playerTransform, finishTransform;
    private float finishRendSizeX;
    Vector2 spawnPos;
    float posDiff;


    #region Unity methods
    private void Awake()
    {
        // The shop canvas is not hidden here; StartGame and the Escape handler hide it.
        mainMenuCanvas.SetActive(false);
        inGameCanvas.SetActive(false);
        pauseCanvas.SetActive(false);
        endGameCanvas.SetActive(false);
    }
    #endregion

    #region Menu methods
    public void ShowEndGame()
    {
        // The level is raised first, so levelInCaze below holds the new level.
        GameManager.Instance.levelManager.IncreaseLevel();

        mainMenuCanvas.SetActive(false);
        inGameCanvas.SetActive(false);
        pauseCanvas.SetActive(false);
        endGameCanvas.SetActive(true);

        int levelInCaze = GameManager.Instance.levelManager.currentLevel;
        int nbLevels = GameManager.Instance.colorChanger.NbLevelsToChange;
        // Rounds up to the next multiple of NbLevelsToChange. With level 7 and 5 levels, 7 - 2 + 5
        // = 10, so the text reads "Level 7 / 10"; level 10 gives 10 - 0 + 5 = 15. If
        // NbLevelsToChange is zero, the modulo throws DivideByZeroException.
        int currentWinInCase = levelInCaze - (levelInCaze % nbLevels) + nbLevels;

        endText.text = "Level " + levelInCaze + " / " + currentWinInCase + "";

        PlayerController.camera.orthographicSize = PlayerController.initialCameraZoom;
        // Each value passed to the callback goes to the top boundary and, negated, to the bottom
        // boundary, so the camera bounds stay symmetric around zero.
        GameManager.Instance.levelManager.cameraBoundariesSetter.topBoundary.CountTo(PlayerController.initialBoundary, .5f, (val) =>
        {
            GameManager.Instance.levelManager.cameraBoundariesSetter.topBoundary = val;
            GameManager.Instance.levelManager.cameraBoundariesSetter.botBoundary = -val;
        });
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.MoveCameraInstantlyToPosition(Vector2.zero);
        GameManager.Instance.levelManager.UnloadLevel();

        crossPromoObj.SetActive(!GameManager.Instance.adsManager.hasNoAds);

        // The video layout needs ads enabled and the video object already active. It shows the
        // right play button and the shop button; otherwise the middle play button and the
        // alternate shop button are shown.
        var showCrossPromoVideo = !GameManager.Instance.adsManager.hasNoAds && crossPromoVideoObj.activeSelf;
        middlePlayButton.SetActive(!showCrossPromoVideo);
        rightPlayButton.SetActive(showCrossPromoVideo);
        shopButton.SetActive(showCrossPromoVideo);
        shopButtonNoCrossPromo.SetActive(!showCrossPromoVideo);

		// Rewards are added to the skin list straight away, while each quantity increase, unlock
		// event and shop refresh happen in their own main-thread callbacks. The popup does not
		// wait for those increases to finish.
		GameManager.Instance.achievementManager.SendLevelAchievement (levelInCaze, false).ThenInMainThread(delegate(List<ShopProduct> rewards) {
			if (rewards != null && rewards.Count > 0)
			{
				var slist = new List<Skin>();
				foreach (var reward in rewards)
				{
					reward.AddQuantity(1, false).ThenInMainThread(delegate (int i) {
						GameManager.Instance.analyticsManager.SendUnlock (reward);
						GameManager.Instance.shopManager.UpdateShopUI ();
					});
					slist.Add(GameManager.Instance.shopManager.GetSkinWithId(reward.ProductId));
				}
				SkinPopupManager.Instance.ShowUnlocks(slist);
			}
		}).CatchInMainThread(delegate(System.Exception err) {
			Debug.LogError ("Achievement: " + err);
		});
    }

    public void GoToShop()
    {
        shopCanvas.SetActive(true);
        inGameCanvas.SetActive(false);
        endGameCanvas.SetActive(false);
        mainMenuCanvas.SetActive(false);
    }

    public void ResetProgressBar(bool resetVars = false)
    {
        progressBar.fillAmount = 0;

        if (!resetVars)
            return;

        playerTransform = PlayerController.player.transform;

        GameObject goToFind = GameObject.Find("Finish");
        // Looks for "Finish" first and falls back to "ForceFinish".
        if (goToFind == null) goToFind = GameObject.Find("ForceFinish");
        finishTransform = goToFind.transform;
        finishRendSizeX = finishTransform.GetComponent<SpriteRenderer>().size.x / 2.0f;

        spawnPos = playerTransform.GetComponent<PlayerController>().startingPos;
        // posDiff is the distance from spawn to the finish sprite's left edge. A finish at x = 50
        // with width 4 and a spawn at x = 2 give 50 - 2 - 2 = 46.
        posDiff = finishTransform.position.x - finishRendSizeX - spawnPos.x;
    }

    public float GetPercentageOfProgressBar()
    {
        float playerOffset = playerTransform.position.x - spawnPos.x;
        // The player's offset divided by that distance, clamped to 0..1. At x = 25 the ratio is 23
        // / 46 = 0.5; a player behind the spawn gives 0 and one past the edge gives 1.
        return Mathf.Max(0, Mathf.Min(1, playerOffset / posDiff));
    }

    public void StartGame()
    {
        inGameCanvas.SetActive(true);
        endGameCanvas.SetActive(false);
        pauseCanvas.SetActive(false);
        mainMenuCanvas.SetActive(false);
        shopCanvas.SetActive(false);
        GameManager.Instance.levelManager.LoadLevel();

    }
    #endregion

    #region Update methods
    private void Update()
    {
        //-Update the progress bar
        if (updateProgressBar && inGameCanvas.activeInHierarchy && playerTransform != null && finishTransform != null)
        {
            float percentage = GetPercentageOfProgressBar();
            // Max stops the bar shrinking when the player moves back, until ResetProgressBar sets
            // it to 0 again.
            progressBar.fillAmount = Mathf.Max(progressBar.fillAmount, percentage);
        }

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (inGameCanvas.activeInHierarchy)
            {
                if (!pauseCanvas.activeInHierarchy)
                {
                    GameManager.Instance.Pause();
                    pauseCanvas.SetActive(true);
                    pauseButton.SetActive(false);
                }
                else
                {
                    GameManager.Instance.UnPause();
                    pauseCanvas.SetActive(false);
                    pauseButton.SetActive(true);
                }
            }
            else if (endGameCanvas.activeInHierarchy)
            {
                Action action = delegate () {
                    inGameCanvas.SetActive(false);
                    pauseCanvas.SetActive(false);
                    endGameCanvas.SetActive(false);
                    mainMenuCanvas.SetActive(true);
                    shopCanvas.SetActive(false);
                };
                // Returns to the main menu once the end-game display settles, on success or error
                // alike, so a failed display cannot leave the player stuck on this screen.
                GameManager.Instance.adsManager.ShowEndGameDisplay().ThenInMainThread(delegate (bool b) {
                    action();
                }).CatchInMainThread(delegate (Exception err) {
                    action();
                });
            }
            else if (shopCanvas.activeInHierarchy)
            {
                inGameCanvas.SetActive(false);
                pauseCanvas.SetActive(false);
                endGameCanvas.SetActive(false);
                mainMenuCanvas.SetActive(true);
                shopCanvas.SetActive(false);
            }
            else
            {
                Application.Quit();
            }
        }
    }
    #endregion

    #region Misc methods
    public void ShowSkipButton()
    {
        skipButtonAnimator.SetBool(skipButtonShowKey, true);
    }

    public void HideSkipButton()
    {
        skipButtonAnimator.SetBool(skipButtonShowKey, false);
    }

    public void RestoreSkipButton() {
        
        // A PlayerController must exist in the scene; otherwise player is null and the next line
        // throws.
        PlayerController player = FindObjectOfType<PlayerController>();

        bool canBeActive = player.deathCount >= player.nbOfDeathBeforeSkip;
        // The object is reactivated first. The Show flag is set one frame later, and only once the
        // death count has reached the skip threshold.
        skipButtonAnimator.gameObject.SetActive(true);

        if (canBeActive) {
            AlreNor.Services.DevTools.Sequence.Create()
                .AddFrameDelay(1)
                .AddAction(ShowSkipButton)
                .Run(0);
        }
    }

    public void ToggleSettingsButtons() {

        for (int i = 0; i < SettingsButtons.Length; i++) {

            // Entries that are null or for which IsDestroyed is true are skipped. Every other
            // button flips its own active state, so buttons that start out of step stay out of
            // step.
            if (SettingsButtons[i] != null && !SettingsButtons[i].IsDestroyed()) {
                SettingsButtons[i].SetActive(!SettingsButtons[i].activeSelf);
            }
        }
    }
    #endregion

}
