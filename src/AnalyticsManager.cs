/*
 * Turns game moments into analytics events: start, death, finish, rating popup, purchase, unlocks
 * and selections. Each level event first checks the level number, so only some levels are
 * reported. Level, progress and skin data are read from the shared game manager.
 */
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.MetaGame.Shop;
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{

    public void SendStart()
    {
        if(checkSendLevel() == false)
            return;
        
        var id = GameManager.Instance.levelManager.currentLevel;
        // Uses "basic" when no skin or product is selected. The name is upper-cased before it is
        // sent.
        var name = (GameManager.Instance.shopManager.selected == null || GameManager.Instance.shopManager.selected.product == null) ? "basic" : GameManager.Instance.shopManager.selected.product.ProductId;
        GameEvents.StartGame(GAME_TYPE.STAGE, id, name.ToUpper());
    }

    public void SendRespawn(float score)
    {
        if(checkSendLevel() == false)
            return;
        
        var patterns = GameManager.Instance.levelManager.patternManager.SpawnedPatterns;
        // Uses the second spawned pattern when there is more than one, and the first when there is
        // exactly one. The list must not be empty.
        var pattern = patterns.Count == 1 ? patterns[0] : patterns[1];
        var patternName = pattern.gameObject.name;

        var levelNb = GameManager.Instance.levelManager.currentLevel;
        // The progress bar fill of 0..1 becomes a whole percent, so 0.456 becomes 45.
        var progress = (int) (GameManager.Instance.uiManager.progressBar.fillAmount * 100.0f);
        GameEvents.EndGame(GAME_TYPE.STAGE, COMPLETION_STATUS.FAIL, score, false, patternName, levelNb, progress);
    }

    public void SendEnd(bool withSkip = false)
    {
        if(checkSendLevel() == false)
            return;
        
        var levelNb = GameManager.Instance.levelManager.currentLevel;
        var progress = (int) (GameManager.Instance.uiManager.progressBar.fillAmount * 100.0f);
        // A finish always reports score 1 and progress 100, and labels how the level was ended by
        // whether it was skipped with a rewarded ad.
        GameEvents.EndGame(GAME_TYPE.STAGE, COMPLETION_STATUS.COMPLETE, 1.0f, false, withSkip ? "Rewarded" : "Yourself", levelNb, 100);
    }

    public void ShowRatePopup()
    {
        AnalyticsCenter.SendEvent("RATE_POPUP");
    }

    public void BuyNoAds()
    {
        AnalyticsCenter.SendEvent("BUY_NO_ADS");
    }

    public void SendUnlock(ShopProduct p)
    {
        AnalyticsCenter.SendEvent("UNLOCK:" + p.ProductId.ToUpper());
    }

    public void SendSelect(ShopProduct p)
    {
        AnalyticsCenter.SendEvent("SELECT:" + p.ProductId.ToUpper());
    }

    private bool checkSendLevel()
    {
        var levelNb = GameManager.Instance.levelManager.currentLevel;
        // Sends every level up to 200, then only multiples of 50. For example, 150 and 250 are
        // sent, but 260 is not.
        return levelNb <= 200 || (levelNb % 50) == 0;
    }
}
