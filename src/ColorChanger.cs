using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ColorChanger : MonoBehaviour
{
    [Sirenix.OdinInspector.ReadOnly]
    public int selectedSkin = 0;
    public List<LevelColors> levelColors;
    public int NbLevelsToChange = 10;

    private string selectedStringKey = "SelectedStringKey";

    [Header("Camera/Images/Materials")]
    public Camera cameraBackground;
    public Material fadeBackGroundMaterial;
    public Material shadowsMaterial;
    public Material targetsBackgroundMaterial;
    public Material finishLightMaterial;
    public Material wallsReflectionMaterial;
    public Image skipButtonBG;

    private void Awake()
    {
        selectedSkin = DataCache.GetValue(selectedStringKey, 0);
        SetLevelColor(selectedSkin);
    }

    public void SetLevelColor(int i = -1)
    {
        var alwaysActuallyUpdate = i < 0 || i >= levelColors.Count;

        if (alwaysActuallyUpdate)
        {
            int nextLevel = GameManager.Instance.levelManager.currentLevel - 1;
            i = nextLevel / NbLevelsToChange % levelColors.Count;
            if (i == selectedSkin)
                return;
            selectedSkin = i;
            DataCache.CacheValue(selectedStringKey, i);
        }
        LevelColors lc = GetSelectedLevelColor(alwaysActuallyUpdate ? selectedSkin : i);

        cameraBackground.backgroundColor = lc.CameraBackgroundColor;
        fadeBackGroundMaterial.color = lc.EffectBackgroundColor;
        shadowsMaterial.color = lc.ShadowColor;
        targetsBackgroundMaterial.color = lc.TargetsBackgroundColor;
        finishLightMaterial.color = lc.FinishLightColor;
        wallsReflectionMaterial.color = lc.WallsReflectionColor;
        skipButtonBG.color = lc.SkipButtonBGColor;
    }

    public LevelColors GetSelectedLevelColor(int i = -1)
    {
        return levelColors[Mathf.Max(0, Mathf.Min(levelColors.Count - 1, i == -1 ? selectedSkin : i))];
    }
}

[Serializable]
public class LevelColors
{
    public Color CameraBackgroundColor;
    public Color EffectBackgroundColor;
    public Color ShadowColor;
    public Color TargetsBackgroundColor;
    public Color FinishLightColor;
    public Color WallsReflectionColor;
    public Color SkipButtonBGColor;
}
