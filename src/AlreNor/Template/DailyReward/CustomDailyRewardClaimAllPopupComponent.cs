/*
 * A popup whose Show returns a promise that resolves once the claim-all button gets a result from
 * DailyRewardController.ClaimAll and the popup has hidden itself.
 */
using AlreNor.Services.MetaGame.DailyReward;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.DailyReward
{
    public class CustomDailyRewardClaimAllPopupComponent : MonoBehaviour
    {
        public Button ClaimAllButton;
        private Promise _claimAllPromise;
        
        public void Start()
        {
            ClaimAllButton.onClick.AddListener(() =>
            {
                // A failed ClaimAll leaves the popup open and the promise pending.
                DailyRewardController.ClaimAll().Then(products =>
                {
                    gameObject.SetActive(false);
                    _claimAllPromise.Resolve();
                });
            });
        }
        
        public IPromise Show()
        {
            _claimAllPromise = new Promise();
            gameObject.SetActive(true);
            
            return _claimAllPromise;
        }
    }
}
