/*
 * Ranking page in the hub with a global tab and a friends tab for the shared RankId. AfterInit
 * shows the loader, requests both rank lists, and fills tabs[0] and tabs[1] plus the matching
 * YourLine entries as each response arrives. Which tab is shown depends on currentIndex and on
 * whether the account is anonymous. Anonymous accounts use the entry two positions further on, so
 * tabs and YourLine are indexed up to currentIndex + 2. Facebook login chains the login, the
 * account login and the friend import, then reloads the tabs.
 */
using System.Collections.Generic;
using AlreNor.Hub.Rank;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Ranking;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Facebook;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;

namespace AlreNor.Hub
{
	public class RankPage : AbstractPage
	{
        /// <summary>
        /// Static, so every instance shares it; both rank queries use it.
        /// </summary>
        public static string RankId = "default";
		[SerializeField] private List<TabController> tabs;
		[SerializeField] private List<HUBButton> buttons;
		[SerializeField] private List<YourController> YourLine;

		private int currentIndex;
		private bool loading;

        public override string Name => "Ranks";

        public override void OnDisplay()
        {
            // SwitchTab returns early when the index is unchanged, so when already on tab 0 the
            // tabs are reloaded directly.
            if (currentIndex != 0) SwitchTab(0);
            else ReloadTabs();
        }

		private void LoadRanks()
		{
            // The two requests are independent and may complete in either order; each fills its
            // own tab and YourLine entry on arrival.
            Ranks.GetGlobalRanks(RankId).Then(response => {
                MainThreadExecutor.ExecuteCoroutine(tabs[0].FillWithRanks(response));
                YourLine[0].Init(response);
            });

			Ranks.GetFriendsRanks(RankId).Then(response => {
                MainThreadExecutor.ExecuteCoroutine(tabs[1].FillWithRanks(response));
                YourLine[1].Init(response);
            });
		}
		
		protected override void AfterInit()
		{
			Loader.SetActive(true);
			LoadRanks();
		    
            ReloadTabs();
			UpdateButtons();
		}

		public void SwitchTab(int index)
		{
			if (currentIndex == index) return;
			currentIndex = index;
		    ReloadTabs();
			UpdateButtons();
		}

		void ReloadTabs()
		{
			foreach (TabController tab in tabs)
				tab.SetActiveContent(false);
			foreach (YourController your in YourLine)
			    your.gameObject.SetActive(false);
		    
            // Everything is hidden first, and the chosen tab only appears once the profile
            // arrives. The loader is hidden here, not when the rank lists finish loading.
            Account.GetProfile(false, false).ThenInMainThread(mySelf =>
            {
                var index = currentIndex;
                // For example, an anonymous account on tab 1 shows tabs[3] and YourLine[3].
                if (mySelf.IsAnonymous) index += 2;
                tabs[index].SetActiveContent(true);
                YourLine[index].gameObject.SetActive(true);
                Loader.SetActive(false);
            });
		}

		void UpdateButtons()
		{
			// Buttons are highlighted by currentIndex alone, without the anonymous offset.
			for (int i = 0; i < buttons.Count; i++)
				buttons[i].SetValue(i == currentIndex);
		}

		public void LazyLoading(Vector2 values)
		{
			
		}

		public void FacebookLogin()
		{
			AnalyticsCenter.SendEvent("HUB_LOGIN_BEGIN", new Dictionary<string, object>()
			{
				{"TYPE", "Facebook"}
			});
			Loader.SetActive(true);
			// Each step waits for the previous one. A failure at any step skips to Catch, which
			// logs it and hides the loader without reloading the tabs.
			FbWraper.Instance.LogIn()
			        .Then(response => Account.LoginWithFacebook(response))
			        .Then(res => Friendship.ImportAllFacebookFriends(true))
			        .ThenInMainThread(response =>
                    {
                        AnalyticsCenter.SendEvent("HUB_LOGIN_END", new Dictionary<string, object>()
                        {
                            {"TYPE", "Facebook"},
                            {"RESULT", "Success"}
                        });
                        Loader.SetActive(false);
                        // Reloading re-reads the profile, so the tab choice reflects the account
                        // after login.
                        ReloadTabs();
                    })
			        .Catch(err => {
			            AnalyticsCenter.SendEvent("HUB_LOGIN_END", new Dictionary<string, object>()
			            {
			                {"TYPE", "Facebook"},
			                {"RESULT", "Failure"}
			            });
			            UnityEngine.Debug.LogError(err);
			            Loader.SetActive(false);
			        });
		}
	}
}
