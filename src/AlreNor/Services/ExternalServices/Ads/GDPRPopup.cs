/*
 * Custom consent popup: AdsCenter.ShowGDPRPopUp instantiates it under the configured canvas and
 * hands out the promise from GetCallBack. Accept resolves it true, Reject false, and Close rejects
 * it; each also forwards the matching consent type to AdsCenter.SetGDPRConsent and closes the
 * popup after 0.2 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using AlreNor.Services.DevTools;
using AlreNor.Services.ExternalServices.Analytics;
using RSG;

namespace AlreNor.Services.ExternalServices.Ads
{
    public class GDPRPopup : MonoBehaviour
    {
        [Header("Buttons")]
        public Button AcceptButton;
        public Button RejectButton;
        public Button CloseButton;
        public Button PrivacyButton;
        
        [Header("URL")]
        public string PrivacyURL = "https://privacy-policy.example/#/privacy";
        
        [Header("Animator")]
        public Animator Animator;
        public string AnimatorCloseTrigger = "Close";
        
        
        private IAdsProvider _provider;
        private Promise<bool> _closePromise;

        /// <summary>
        /// An empty link falls back to the built-in default, and one without a scheme gets an http
        /// scheme prefixed before the buttons are wired.
        /// </summary>
        private void Awake()
        {
            if (string.IsNullOrEmpty(PrivacyURL))
            {
                PrivacyURL = "https://privacy-policy.example/#/privacy";
            }
            else if (!PrivacyURL.StartsWith("http://") && !PrivacyURL.StartsWith("https://"))
            {
                PrivacyURL = "http://" + PrivacyURL;
            }
            
            SetupButtons();
        }

        /// <summary>
        /// Returns the pending promise if there is one, otherwise creates a new one; the button
        /// handlers settle this field, so it has to be called before any button is pressed.
        /// </summary>
        internal IPromise<bool> GetCallBack()
        {
            if (_closePromise == null || _closePromise.CurState != PromiseState.Pending)
            {
                _closePromise = new Promise<bool>();
            }

            return _closePromise;
        }

        private void SetupButtons()
        {
            if (AcceptButton != null)
            {
                // Listeners are cleared first so earlier handlers do not also fire.
                AcceptButton.onClick.RemoveAllListeners();
                AcceptButton.onClick.AddListener(() => {
                    if (_closePromise.CurState == PromiseState.Pending) _closePromise.Resolve(true);
                    AdsCenter.Instance.SetGDPRConsent(GDPREvents.CONSENT_TYPE.ACCEPTED);
                    Sequence.Run(Close, 0.2f);
                });
            }
            
            if (RejectButton != null)
            {
                RejectButton.onClick.RemoveAllListeners();
                RejectButton.onClick.AddListener(() => {
                    if (_closePromise.CurState == PromiseState.Pending) _closePromise.Resolve(false);
                    AdsCenter.Instance.SetGDPRConsent(GDPREvents.CONSENT_TYPE.DENIED);
                    Sequence.Run(Close, 0.2f);
                });
            }
            
            if (CloseButton != null)
            {
                CloseButton.onClick.RemoveAllListeners();
                CloseButton.onClick.AddListener(() => {
                    // Closing without a choice rejects the promise and records UNKNOWN, which
                    // MoPubProvider.SetGDPRConsent handles in its default branch by granting
                    // consent.
                    if (_closePromise.CurState == PromiseState.Pending) _closePromise.Reject(new System.Exception("No status defined."));
                    AdsCenter.Instance.SetGDPRConsent(GDPREvents.CONSENT_TYPE.UNKNOWN);
                    Sequence.Run(Close, 0.2f);
                });
            }
            
            if (PrivacyButton != null)
            {
                PrivacyButton.onClick.RemoveAllListeners();
                PrivacyButton.onClick.AddListener(() => {
                    Application.OpenURL(PrivacyURL);
                });
            }
        }
        
        /// <summary>
        /// Without an Animator the object is destroyed at once; otherwise the close trigger fires
        /// and destruction follows 1 second later, giving the animation time to play.
        /// </summary>
        private void Close() {
            if (Animator == null) {
                Destroy(this.gameObject);
            }
            else {
                Animator.SetTrigger(AnimatorCloseTrigger);
                Sequence.Run(() => {
                    Destroy(this.gameObject);
                }, 1f);
            }
        }
    }
}
