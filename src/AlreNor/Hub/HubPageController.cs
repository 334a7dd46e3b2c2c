/*
 * Drives the hub's tabbed pages. Start sends an open event, shows the loader, loads translations
 * and waits for the SDK; it then initialises every page and selects page 0. UpdateHUB activates
 * the page and highlights the button at the same list index, so pages and buttons must be listed
 * in the same order. Close goes back to page 0 after a visit to page 2 or 3, and otherwise closes
 * the hub.
 */
using System.Collections.Generic;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Language;
using AlreNor.Template;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Hub
{
    public class HubPageController : MonoBehaviour
    {
        /// <summary>
        /// Static, so the last selected page outlives this component and is still set when the hub
        /// opens again.
        /// </summary>
        public static int IndexPage;

        [SerializeField] private SceneController Controller;
        [SerializeField] private List<AbstractPage> pages;
        [SerializeField] private List<HUBButton> buttons;

        [SerializeField] private GameObject Loader;

        /// <summary>
        /// Counts switches into page 2 or 3 since the last reset; any nonzero value makes Close
        /// return to page 0 instead of closing.
        /// </summary>
        private int stack;

        // Use this for initialization
        private void Start()
        {
            AnalyticsCenter.SendEvent("HUB_OPEN", null,
                AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
            Loader.SetActive(true);
            LocalizedTranslate.Init(null, "Translation.json");
            SDK.Init(true, false, false)
                .Then(delegate
                {
                    // The SDK callback can arrive after this component has been destroyed, and
                    // Unity's bool check stops the setup in that case.
                    if (!this) return;
                    
                    foreach (var page in pages)
                    {
                        page.Init(this);
                    }

                    // SwitchPage returns early when the index is unchanged. A stored index of 0
                    // therefore needs a direct UpdateHUB, while a leftover nonzero index is reset
                    // through SwitchPage.
                    if (IndexPage != 0)
                    {
                        SwitchPage(0);
                    }
                    else
                    {
                        UpdateHUB();
                    }
                });
        }

        private void UpdateHUB()
        {
            UpdatePage();
            UpdateButtons();
        }

        public void SwitchPage(int i)
        {
            if (IndexPage == i) return;
            IndexPage = i;
            if (i == 2 || i == 3) //Not Home Not Shop
            {
                stack++;
            }

            UpdateHUB();
        }

        private void UpdateButtons()
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].SetValue(i == IndexPage);
            }
        }

        private void UpdatePage()
        {
            for (int i = 0; i < pages.Count; i++)
            {
                if (i == IndexPage)
                {
                    pages[i].OnDisplay();
                    pages[i].gameObject.SetActive(true);
                   AnalyticsCenter.SendEvent("HUB_SHOWPAGE",
	                   new Dictionary<string, object>()
	                   {
		                   {"PAGE_NAME", pages[i].Name }
	                   },
	                   AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
                }
                else if (pages[i].gameObject.activeInHierarchy)
                {
                    // Only a page that is still active is deactivated and gets OnClose, so pages
                    // that are already hidden are not closed again on each switch.
                    pages[i].gameObject.SetActive(false);
                    pages[i].OnClose();
                }
            }
        }

        public void Close()
        {
            // Example: switching to page 2 and then page 3 leaves stack at 2. The first Close
            // resets it and returns to page 0, and a second Close sends HUB_CLOSE and closes the
            // hub.
            if (stack >= 1)
            {
                stack = 0;
                SwitchPage(0);
                return;
            }

            if (Controller == null) return;
             AnalyticsCenter.SendEvent("HUB_CLOSE", null,
                 AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);

            Controller.Close();
        }
    }
}
