/*
 * Drives the level lifecycle. Awake reads the saved level number. LoadLevel tears down the
 * previous level and player, asks the pattern spawner for the current level, then frames the spawn
 * point before creating the player through a short timed sequence. PlayCinematics builds two
 * throwaway transforms for the ProCamera2D cinematics component, and SpawnPlayer destroys them one
 * frame after it runs, so the shared targets list ties those two methods together. IncreaseLevel
 * saves the advanced number, and LoadNextLevel waits for the end-game display before reloading.
 */
using System.Collections.Generic;
using UnityEngine;
using AlreNor.Libs;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Tools.Extensions;
using System;
using DigitalRuby.Tween;
using UnityEngine.UI;
using DG.Tweening;
using AlreNor.Services.GameTools.PatternSpawner;
using Com.LuisPedroFonseca.ProCamera2D;

public class LevelsManager : MonoBehaviour
{
    public PatternSpawnerManager patternManager;
    public int currentLevel { get; private set; }
    /// <summary>
    /// Cache key for the level number; Awake reads it and IncreaseLevel writes it, so both must use
    /// this same key.
    /// </summary>
    private static string currentLevelKey="CurrentLoadedLevel";

    /// <summary>
    /// Holds the cinematic targets made by PlayCinematics so SpawnPlayer can destroy their game
    /// objects; it stays null until PlayCinematics runs.
    /// </summary>
    private List<CinematicTarget> targets;

    public CameraBoundariesSetter cameraBoundariesSetter;

    [Header("Cinematics")]
    public float timeToStayOnFinish = .5f;
    public float timeToMoveOnStart = 1f;
    public float timeToStayOnStart = .5f;

    #region UNITY CALLS

    private void Awake()
    {
        // Defaults to 1 on a first run, so levels are numbered from 1.
        currentLevel = DataCache.GetValue(currentLevelKey, 1);
        cameraBoundariesSetter=GetComponent<CameraBoundariesSetter>();
    }

    #endregion

    public void LoadLevel()
    {
        GameManager.Instance.uiManager.levelClearedText.gameObject.SetActive(false);
        GameManager.Instance.uiManager.skipButtonAnimator.gameObject.SetActive(true);

        GameManager.Instance.uiManager.pauseButton.gameObject.SetActive(true);

        Extensions.SetTimeScale(1f);
        // Restores the zoom kept in PlayerController only when one has been recorded, which is a
        // positive value.
        if (PlayerController.initialCameraZoom > 0)
        {
            PlayerController.camera.orthographicSize = PlayerController.initialCameraZoom;
        }
        ProCamera2D.Instance.GetComponent<ProCamera2DNumericBoundaries>().enabled = true;
        GameManager.Instance.uiManager.ResetProgressBar();
        ProCamera2D.Instance.MoveCameraInstantlyToPosition(Vector2.zero);
        ProCamera2D.Instance.RemoveAllCameraTargets();

        // Clears spawned patterns and the player before the new level spawns.
        UnloadLevel();
        
        if (PlayerController.player != null)
        {
            Destroy(PlayerController.player.gameObject);
        }

        // The spawner index is zero-based while currentLevel starts at 1, so level 3 spawns index
        // 2; Mathf.Max keeps a level of 0 or below from giving a negative index.
        patternManager.SpawnLevel(Mathf.Max(currentLevel - 1, 0)).ThenInMainThread((spawned) =>
        {
            cameraBoundariesSetter.SetCameraBoundaries();

            Vector2 startingPos = GameManager.Instance.playerPrefab.GetComponent<PlayerController>().startingPos;
            GameObject tmpSpawn = GameObject.Find("Spawn");
            if (tmpSpawn != null)
            {
                startingPos = tmpSpawn.transform.position;
            }

            // Resets the camera a second time now that the spawned level exists, then frames the
            // Spawn object as the only target.
            ProCamera2D.Instance.MoveCameraInstantlyToPosition(Vector2.zero);
            ProCamera2D.Instance.RemoveAllCameraTargets();
            if (tmpSpawn != null)
            {
                ProCamera2D.Instance.AddCameraTarget(tmpSpawn.transform);
            }
            // After a half-second hold the spawn target is dropped, the player is created, and
            // then the progress bar is reset and set to update, in that order.
            AlreNor.Services.DevTools.Sequence.Create()
            .AddDelay(0.5f).AddAction(()=> {
                if (tmpSpawn != null)
                {
                    ProCamera2D.Instance.RemoveCameraTarget(tmpSpawn.transform);
                }
            })
            .AddAction(SpawnPlayer).AddAction(() =>
            {
                GameManager.Instance.uiManager.ResetProgressBar(true);
                GameManager.Instance.uiManager.updateProgressBar = true;
            }).Run();
        }).Catch((Exception err) =>
        {
            Debug.LogError(err.Message);
        });
    }

    public void PlayCinematics()
    {

        // The level must contain an object named Finish or ForceFinish, because its transform is
        // read unconditionally below.
        GameObject finishObject = GameObject.Find("Finish");
        if (finishObject == null)
        {
            finishObject = GameObject.Find("ForceFinish");
        }

        Transform finishTransform = finishObject.transform;
        // The camera holds on new objects placed at copied positions, and SpawnPlayer later
        // destroys them through targets.
        GameObject finishGoForCinem = new GameObject("CinematicsFinish");
        finishGoForCinem.transform.position = finishTransform.position;

        GameObject spawnObj = GameObject.Find("Spawn");
        GameObject spawnGoForCinem = new GameObject("CinematicsSpawn");
        Transform spawnTransform;
        if (spawnObj == null)
        {
            spawnGoForCinem.transform.position = GameManager.Instance.playerPrefab.GetComponent<PlayerController>().startingPos;
            spawnTransform = spawnGoForCinem.transform;
        }
        else
        {
            spawnGoForCinem.transform.position = spawnObj.transform.position;
            spawnTransform = spawnGoForCinem.transform;
        }

        var CinematicsComponent = ProCamera2D.Instance.GetComponent<ProCamera2DCinematics>();

        targets = new List<CinematicTarget>();

        // The first target cuts straight to the finish with no ease-in and holds there. The second
        // eases back to the spawn over timeToMoveOnStart, so the camera shows the finish first and
        // then the start.
        CinematicTarget target1 = new CinematicTarget();
        target1.TargetTransform = finishGoForCinem.transform;
        target1.HoldDuration = timeToStayOnFinish;
        target1.EaseInDuration = 0;

        targets.Add(target1);

        CinematicTarget target2 = new CinematicTarget();
        target2.TargetTransform = spawnTransform;
        target2.HoldDuration = timeToStayOnStart;
        target2.EaseInDuration = timeToMoveOnStart;
        target2.EaseType = Com.LuisPedroFonseca.ProCamera2D.EaseType.EaseInOut;

        targets.Add(target2);

        CinematicsComponent.CinematicTargets = targets;

        CinematicsComponent.Play();


    }

    public void SpawnPlayer()
    {
        // Destroying the cinematic objects waits one frame, while the player is instantiated at
        // once below.
        AlreNor.Services.DevTools.Sequence.Create().AddFrameDelay(1).AddAction(() =>
        {
            if (targets != null && targets.Count > 0)
            {
                foreach (CinematicTarget target in targets)
                {
                    Destroy(target.TargetTransform.gameObject);
                }

                // Swapped for an empty list so a later call finds nothing left to destroy.
                targets = new List<CinematicTarget>();
            }

        }).Run();
        Instantiate(GameManager.Instance.playerPrefab);
    }

    public void IncreaseLevel()
    {
        // Saved at once so the advanced level survives a restart; going from 4 to 5 stores 5.
        currentLevel++;
        DataCache.CacheValue(currentLevelKey, currentLevel);
    }


    public void LoadNextLevel()
    {
        // The reload runs on the main thread only after the end-game display's promise resolves.
        GameManager.Instance.adsManager.ShowEndGameDisplay().ThenInMainThread((b) => {
            UnloadLevel();
            LoadLevel();
        });
    }

    public void UnloadLevel()
    {
        patternManager.Reset();
        if (PlayerController.player != null)
        {
            Destroy(PlayerController.player.gameObject);
            // Destroy only takes effect later in the frame, so clearing the static reference makes
            // later null checks see no player.
            PlayerController.player = null;
        }
    }   

}
