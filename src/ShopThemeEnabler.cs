/*
 * When the shop opens, sets level color 0 one frame later, hides the scroll blocker, and either
 * builds the shop or previews the selected skin again; on close it restores the color of the
 * selected skin.
 */
using AlreNor.Services.DevTools;
using UnityEngine;

public class ShopThemeEnabler : MonoBehaviour
{
    private void OnEnable()
    {
        Sequence.Create()
            .AddFrameDelay(1)
            .AddAction(() => {
                GameManager.Instance.colorChanger.SetLevelColor(0);
            })
            .Run();

        GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(false);

        ShopManager sh = GameManager.Instance.shopManager;
        if (sh == null) return;

        // One child or fewer under the level holder is taken as an unfilled shop, so Init runs
        // with FillShop; otherwise the current selection is previewed, or Init runs again if
        // nothing is selected.
        if (sh.levelPlayerCellHolder.childCount <= 1) // Level
            sh.Init(sh.FillShop);
        else if (sh.selected != null)
        {
            sh.Preview(sh.selected);
        }
        else
        {
            sh.Init(sh.FillShop);
        }
    }

    private void OnDisable()
    {
        GameManager.Instance.colorChanger.SetLevelColor(GameManager.Instance.colorChanger.selectedSkin);
    }
}
