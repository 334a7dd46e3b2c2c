/*
 * Fills the hub's app list with one AppLineBehaviour row per cross-promoted app. After Init, a
 * sequence polls until the feature image stops loading, then fetches the app list. It instantiates
 * the rows under AppList, grows the list's height to fit them and shows the container. The
 * inherited Loader is hidden on both success and failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlreNor.Services.DevTools;
using AlreNor.Services.MetaGame.CrossPromotion;
using AlreNor.Services.MetaGame.HubApps;
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Hub
{
    public class AppsPage : AbstractPage
    {
        [SerializeField] private AppLineBehaviour AppIconPrefab;
        [SerializeField] private RectTransform AppList;
        [SerializeField] private GameObject AppContainer;
        [SerializeField] private CrossPromotionBehaviour FeatureImage;

        public override string Name
        {
            get { return "Apps"; }
        }

        protected override void AfterInit()
        {
            // The polling coroutine is the first step, so the app request is only made after the
            // feature image has finished loading.
            Sequence.Create()
                .AddAction(WaitForFeature())
                .AddAction(
                    () =>
                    {
                        Canvas.ForceUpdateCanvases();
                        GlobalAppManager.GetOtherApps(string.Empty).ThenInMainThread(delegate(List<CrossPromotionModel> list)
                            {
                                foreach (var app in list)
                                {
                                    var prefabAppIcon = Instantiate(AppIconPrefab, Vector3.zero, Quaternion.identity, AppList);

                                    prefabAppIcon.Init(app);
                                    prefabAppIcon.transform.localPosition = Vector3.zero;
                                    prefabAppIcon.transform.localRotation = Quaternion.identity;
                                }

                            
                    
                                var grid    = AppList.GetComponent<GridLayoutGroup>();
                                var sizeDelta = AppList.sizeDelta;
                                // Rows are counted as three cells each: 7 apps give
                                // CeilToInt(7/3f) = 3 rows. With a cell height of 200, spacing of
                                // 20 and top padding of 10, the list grows by 220*3 - 20 + 10 =
                                // 650.
                                var lines   = Mathf.CeilToInt(list.Count/3f);
                                sizeDelta.y += (grid.cellSize.y + grid.spacing.y)*lines-grid.spacing.y + grid.padding.top;
                                AppList.sizeDelta = sizeDelta;

                                AppContainer.SetActive(true);
                                Canvas.ForceUpdateCanvases();
                                Loader.SetActive(false);
                            })
                        .Catch(delegate(Exception err)
                            {
                                Debug.LogError(err);
                                // AppContainer is not activated on this path; only the loader is
                                // hidden.
                                Loader.SetActive(false);
                            });
                    })
                .Run(0);
        }

        private IEnumerator WaitForFeature()
        {
            // A single WaitForSeconds is reused for every 0.1 second poll instead of a new one
            // being made each time round the loop.
            WaitForSeconds wait = new WaitForSeconds(0.1f);
            while (FeatureImage.IsLoading)
            {
                yield return wait;
            }
        }
    }
}
