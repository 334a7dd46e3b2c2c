/*
 * Drives one skin cell in the shop grid: it shows which of four states the skin is in, loads its
 * picture once, and reacts to taps. UpdateUI picks a mode from the shop manager's current
 * selection and the product's ownership, and SetMode toggles the matching overlay and fills its
 * unlock text. Select starts the game, previews the skin, or asks the skin to become selected,
 * with haptic feedback for the outcome.
 */
using System;
using AlreNor.Services.GameTools.FeedbackHaptic;
using AlreNor.Tools.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerCell : MonoBehaviour
{
    [Header("Levels")]
    public TextMeshProUGUI levelUnlockText;
    public GameObject levelLockedObj;

    [Header("Rewarded")]
    public TextMeshProUGUI adUnlockText;
    public GameObject adLockedObj;

    [Header("General")]
    public GameObject unlockedObj;
    public GameObject selectedObj;
    public Image playerImg;
    public Skin skin;
    /// <summary>
    /// Set once the sprite has arrived, so later UpdateUI calls skip reloading the image.
    /// </summary>
    bool imageSet;

    public void Start() {
        this.imageSet = false;
        this.UpdateUI();
    }

    public void UpdateUI() {
        if (GameManager.Instance.shopManager.selected != null && GameManager.Instance.shopManager.selected.product.ProductId == this.skin.product.ProductId) {
            this.SetMode(Mode.Selected);
        } else if (this.skin.product.IsOwned) {
            this.SetMode(Mode.Unlocked);
        } else {
            // Unowned products are split by Order: below 200 they show the level lock, otherwise
            // the rewarded lock. For example, Order 150 gives LockedLevel.
            this.SetMode((this.skin.product.Order < 200) ? Mode.LockedLevel : Mode.LockedRewarded);
        }

        if (this.imageSet) {
            return;
        }
        this.skin.GetImage().ThenInMainThread((s) => {
            this.playerImg.sprite = s;
            this.imageSet = true;
        });
    }

    private enum Mode { LockedLevel, LockedRewarded, Unlocked, Selected }

    public void Select() {
        if (GameManager.Instance.shopManager.selected != null && GameManager.Instance.shopManager.selected.product.ProductId == this.skin.product.ProductId)
        {
            // Tapping the already selected cell starts the game unless another skin is being
            // previewed; in that case the preview switches back to this one.
            if (GameManager.Instance.shopManager.previewSkin == null || GameManager.Instance.shopManager.previewSkin == this.skin) {
                GameManager.Instance.uiManager.StartGame();
            } else {
                GameManager.Instance.shopManager.Preview(this.skin);
            }
        } else {
            if (!this.skin.product.IsOwned) {
                FeedbackHapticHandler.Trigger(FeedbackHapticType.Failure);
                GameManager.Instance.shopManager.Preview(this.skin);
            } else {
                this.skin
                    .Select()
                    .ThenInMainThread((bool b) => {
                        // A true result picks the success haptic and a false one the plain
                        // selection haptic.
                        FeedbackHapticHandler.Trigger(b ? FeedbackHapticType.Success : FeedbackHapticType.Selection);
                    }).CatchInMainThread((Exception err) => {
                        Debug.LogError(err);
                        FeedbackHapticHandler.Trigger(FeedbackHapticType.Failure);
                    });
            }
        }
    }

    private void SetMode(Mode m) {
        bool selected = m == Mode.Selected;
        // The four modes are exclusive, so exactly one overlay ends up active; each is only
        // toggled when its state differs.
        if (this.selectedObj.activeSelf != selected) {
            this.selectedObj.SetActive(selected);
        }
        bool unlocked = m == Mode.Unlocked;
        if (this.unlockedObj.activeSelf != unlocked) {
            this.unlockedObj.SetActive(unlocked);
        }
        bool lockedLevel = m == Mode.LockedLevel;
        if (this.levelLockedObj.activeSelf != lockedLevel) {
            this.levelLockedObj.SetActive(lockedLevel);
        }
        bool lockedReward = m == Mode.LockedRewarded;
        if (this.adLockedObj.activeSelf != lockedReward) {
            this.adLockedObj.SetActive(lockedReward);
        }
        if (lockedReward) {
            int remainingThreshold = this.skin.GetRemainingThreshold();
            // A remaining count below 1 clears the label instead of showing zero or a negative
            // number.
            this.adUnlockText.text = remainingThreshold < 1 ? string.Empty : remainingThreshold.ToString();
        } else if (lockedLevel) {
            this.levelUnlockText.text = this.skin.GetThreshold().ToString();
        }
    }
}
