/*
 * Shows the current level plus offset on the label each time it is enabled, e.g. level 4 with
 * offset 1 shows "5".
 */
using AlreNor.Services.MetaGame.Shop;
using TMPro;
using UnityEngine;

public class TextLevelSetter : MonoBehaviour
{
    public int offset;

    void OnEnable()
    {
        int level = GameManager.Instance.levelManager.currentLevel + offset;

        GetComponent<TextMeshProUGUI> ().text = (level).ToString();
    }
}
