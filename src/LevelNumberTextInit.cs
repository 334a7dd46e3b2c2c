using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelNumberTextInit : MonoBehaviour
{
    public bool addTargetLevel = true;

    private void OnEnable()
    {
        int level = GameManager.Instance.levelManager.currentLevel;
        int target = level - level % GameManager.Instance.colorChanger.NbLevelsToChange + GameManager.Instance.colorChanger.NbLevelsToChange;
        GetComponent<TextMeshProUGUI>().text = "Level " + level + (addTargetLevel ? " / " + target : string.Empty);
    }
}
