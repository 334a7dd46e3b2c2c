/*
 * A Unity test harness for the ads service. It registers a custom GDPR popup with AdsCenter and
 * initializes it on Start, then colors two images green or red to show whether an interstitial or
 * rewarded ad is ready. Public methods, meant for UI buttons, display ads, toggle the banner and
 * show the GDPR popup, logging the promise results.
 */
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.Security;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AdsTest : MonoBehaviour
{
    public Image RewardedReady;
    public Image InterstitialReady;

    public GDPRPopup customPopUp;

    public Transform canvasPopUp;

    private void Start()
    {
        // The custom popup and its parent canvas are handed to AdsCenter before Init runs.
        AdsCenter.SetCustomGDPR(customPopUp, canvasPopUp);
        AdsCenter.Init();
    }

    private bool sw = false;
    private void Update()
    {
        // Instance can still be null here, and then the indicators are left as they are.
        if (AdsCenter.Instance == null)
        {
            return;
        }
        // The indicators refresh only on frames whose count is a multiple of 30, such as 0, 30 and
        // 60.
        if (Time.frameCount % 30 != 0)
        {
            return;
        }

        InterstitialReady.color = AdsCenter.Instance.IsInterstitialReady ? Color.green : Color.red;
        RewardedReady.color = AdsCenter.Instance.IsRewardedReady ? Color.green : Color.red;
    }

    public void DisplayRewarded()
    {
        AdsCenter.Instance.DisplayRewarded().Then((res) =>
        {
            Debug.Log("Rewarded Done : " + res.ToJSON());
        }).Catch(err =>
        {
            Debug.LogError(err);
        });
    }
    
    public void DisplayIntertitial()
    {
        AdsCenter.Instance.DisplayInterstitial().Then((res) =>
        {
            Debug.Log("Inter Done : " + res);
        });
    }
    
    /// <summary>
    /// The first call hides the banner because sw starts false, the second call shows it, and so on
    /// alternately.
    /// </summary>
    public void DisplayBanner()
    {
        if (sw)
        {
            AdsCenter.Instance.DisplayBanner();
        }
        else
        {
            AdsCenter.Instance.HideBanner();
        }

        sw ^= true;
    }
    
    
    public void DisplayGDPRPopUp()
    {
        DisplayGDPRPopUp(true);
    }

    /// <summary>
    /// The public overload always passes true; a call without an argument would pass false.
    /// </summary>
    private void DisplayGDPRPopUp(bool force = false)
    {
        AdsCenter.Instance.ShowGDPRPopUp(force).Then(result =>
        {
            Debug.Log("DONE : " + result);

        }).Catch(error =>
        {
            Debug.LogError("Error : " + error);
        });
    }
}
