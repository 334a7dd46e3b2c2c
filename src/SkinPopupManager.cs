/*
 * Shows queued skin unlocks one at a time: ShowUnlocks stores the list and shows its head, Hide
 * removes the head, and KeepShowing shows the next. GoToShop hides the current popup and opens the
 * shop only when it leads to the last one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class SkinPopupManager : Singleton<SkinPopupManager>
{
    public Animator animator;
    public Image img;

    private List<Skin> list;

    public void ShowUnlocks(List<Skin> l)
    {
        if(l == null || l.Count == 0) return;
        list = l;
        ShowUnlock(l.First());
    }

    public void ShowUnlock(Skin s)
    {
        // The sprite is assigned whenever it loads, while the Show trigger fires at once.
        s.GetImage()
            .Then(sprite => {
                img.sprite = sprite;
            });
        animator.SetTrigger("Show");
    }

    public void Hide()
    {
        animator.SetTrigger("Hide");
        list.RemoveAt(0);
    }

    public void GoToShop()
    {
        if(list == null || list.Count == 0) return;
        Hide();
        // Checked after Hide removed the current skin: with 3 queued, 2 remain and it returns;
        // with 2 queued, 1 remains and the shop opens.
        if(list.Count > 1) return;
        GameManager.Instance.uiManager.GoToShop();
    }

    public void KeepShowing()
    {
        if(list == null || list.Count == 0) return;
        ShowUnlock(list.First());

    }
}
