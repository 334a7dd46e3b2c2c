/*
 * The Facebook login page of the hub. AfterInit initialises the Facebook wrapper. On display, the
 * page hides the main hub UI and moves on to page 3 if the stored profile is not anonymous.
 * FacebookLogin runs the Facebook login, the account login with the returned response and the
 * import of Facebook friends, then reports success and switches to page 3. OnClose restores the
 * hidden UI.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools;
using AlreNor.Tools.Unity;
using UnityEngine;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.MetaGame;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Facebook;

namespace AlreNor.Hub
{
    public class LoginPage : AbstractPage
    {
        [Space]
        [SerializeField] private GameObject MainBack;
        [SerializeField] private GameObject ProfileIcon;
        [SerializeField] private GameObject ProfileBack;
        [SerializeField] private GameObject Footer;
        
        public override string Name
        {
            get { return "Login"; }
        }
        
        protected override void AfterInit()
        {
            FbWraper.Init();
        }


        public override void OnDisplay()
        {
            // The UI is hidden before the profile request returns, so an anonymous user stays on
            // this page with the login layout showing.
            SetActiveAllUi(false);
            Account.GetProfile(false,false).ThenInMainThread(delegate(SelfUser user)
            {
                if (!user.IsAnonymous)
                {
                    // SwitchPage runs UpdatePage, which deactivates this page and calls OnClose,
                    // and that restores the hidden UI.
                    pageController.SwitchPage(3);
                }
            });
        }

        public void FacebookLogin()
        {
             AnalyticsCenter.SendEvent("HUB_LOGIN_BEGIN",new Dictionary<string, object>()
             {
                {"TYPE","Facebook" }
             },
             AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
            Loader.SetActive(true);
            // Each step starts only after the previous one resolves. A failure in any step skips
            // to Catch, which logs a failure event and hides the loader but leaves the page where
            // it is.
            FbWraper.Instance.LogIn()
                .Then(response =>
                {
                    return Account.LoginWithFacebook(response);
                }).Then(res =>
                {
                    return Friendship.ImportAllFacebookFriends(true);
                }).Then(response =>
                {
                    AnalyticsCenter.SendEvent("HUB_LOGIN_END", new Dictionary<string, object>()
                    {
                        {"TYPE", "Facebook"},
                        {"RESULT", "Success"}
                    }, AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
                    Loader.SetActive(false);
                    pageController.SwitchPage(3);
                })
                .Catch(err => {
                    AnalyticsCenter.SendEvent("HUB_LOGIN_END", new Dictionary<string, object>()
                    {
                        {"TYPE", "Facebook"},
                        {"RESULT", "Failure"}
                    }, AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
                    Debug.LogError(err);
                    Loader.SetActive(false);
                }
                );
        }
        

        public override void OnClose()
        {
            SetActiveAllUi(true);
        }

        void SetActiveAllUi(bool value)
        {
            MainBack.SetActive(value);
            ProfileIcon.SetActive(value);
            // ProfileBack is set opposite to the others, so it is visible exactly while the login
            // layout is shown.
            ProfileBack.SetActive(!value);
            Footer.SetActive(value);
        }
    }
}
