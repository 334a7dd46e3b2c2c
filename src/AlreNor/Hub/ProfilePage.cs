/*
 * Shows and edits the current account's profile inside the hub. On display it swaps the profile
 * background in for the main background, icon and footer, loads the profile, and fills the slug,
 * first-name and last-name fields and the picture. Slug edits are checked with the server for
 * availability after a debounce delay, and the field turns green or red; a shared delayToWait
 * value lets further edits push the check back without starting a second coroutine. Validate sends
 * the edited names with the stored gender and birthdate, and logout replaces the session with a
 * new anonymous account. ErrorObject holds the error labels: an asterisk per field and one shared
 * message.
 */
using System.Collections;
using System.Collections.Generic;
using AlreNor.Services.DevTools;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.MetaGame;
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Hub
{

    public class ProfilePage : AbstractPage
    {
        private float slugTime;

        public override string Name => "Profil";
        public override void OnDisplay()
        {
            ProfileBack.SetActive(true);
            ProfileIcon.SetActive(false);
            MainBack.SetActive(false);
            Footer.SetActive(false);

            ErrorFields.Reset(defaultColor);
            // The callback runs on the main thread, so it can touch UI components; it also records
            // the slug text color that later resets restore.
            Account.GetProfile(false, false).ThenInMainThread(mySelf =>
            {
                this.mySelf = mySelf;
                defaultColor = Slug.textComponent.color;
                Slug.text = mySelf.Slug;
                FirstName.text = mySelf.FirstName;
                LastName.text = mySelf.LastName;
                // CheckSlug compares against mySelf.Slug, so it is only let through once mySelf
                // has been loaded here.
                enabledCheck = true;
                // The picture comes from its own promise, so it may appear after the text fields
                // are filled.
                mySelf.ProfilePicture.Then(image => ProfileImage.sprite = image);
            });
        }

        [SerializeField]
        private Image ProfileImage;
        [SerializeField]
        private InputField Slug;
        [SerializeField]
        private InputField FirstName;
        [SerializeField]
        private InputField LastName;
        [SerializeField]
        private ErrorObject ErrorFields;
        /// <summary>
        /// Measured in seconds and counted down in 0.1 s steps, so a value of 0.5 gives about five
        /// waits before the query.
        /// </summary>
        [SerializeField]
        private float delayBetweenSlugCheck;

        [Space]
        [SerializeField]
        private GameObject MainBack;
        [SerializeField]
        private GameObject ProfileIcon;
        [SerializeField]
        private GameObject ProfileBack;
        [SerializeField]
        private GameObject Footer;

        [SerializeField]
        private Sprite NewProfileImage;
        [SerializeField]
        private Texture2D NewProfileTexture;

        public override void OnClose()
        {
            // Turning the flag off stops CheckSlug from querying the server while the page is
            // closed.
            enabledCheck = false;
            ProfileBack.SetActive(false);
            ProfileIcon.SetActive(true);
            MainBack.SetActive(true);
            Footer.SetActive(true);
        }

        private SelfUser mySelf;
        private Color defaultColor;
        private Sequence checkSequence;
        private float delayToWait;
        private bool coroutineLoading;
        private bool enabledCheck;

        /// <summary>
        /// Polls every 0.1 s until delayToWait reaches zero or less. CheckSlug resets delayToWait
        /// on each edit, so the query only runs once edits pause for the full delay. For example,
        /// with a delay of 0.3 and a new edit 0.2 s into the wait, the countdown restarts at 0.3.
        /// </summary>
        IEnumerator CheckSlugCoroutine()
        {
            coroutineLoading = true;
            var wait = new WaitForSeconds(0.1f);
            while (delayToWait > 0f)
            {
                yield return wait;
                delayToWait -= 0.1f;
            }
            // The slug sent is the field's text when the wait ends, not when the coroutine
            // started.
            Account.CheckSlugAvailable(Slug.text).Then(result =>
            {
                if (!result)
                {
                    // An unavailable slug puts the asterisk on field 0, the slug label, and shows
                    // "Fail" as the shared message.
                    Slug.textComponent.color = Color.red;
                    ErrorFields.SetError("Fail", 0);
                }
                else
                {
                    ErrorFields.Reset(defaultColor);
                    Slug.textComponent.color = Color.green;
                }
            });
            coroutineLoading = false;
        }

        public void CheckSlug()
        {
            // Text shorter than three characters returns before the reset, so any earlier error
            // marks and color stay.
            if (!enabledCheck || Slug.text.Length < 3) return;
            ErrorFields.Reset(defaultColor);
            // If the slug is unchanged from the loaded profile, the default color is restored and
            // no query is made.
            if (mySelf.Slug.Equals(Slug.text))
            {
                Slug.textComponent.color = defaultColor;
                return;
            }

            delayToWait = delayBetweenSlugCheck;
            // If a coroutine is already waiting, it picks up the refreshed delay set just above
            // instead of a second one being started.
            if (coroutineLoading) return;
            StartCoroutine(CheckSlugCoroutine());
        }

        public void ClosePage()
        {
            pageController.Close();
        }
        public void ClickOnValidate()
        {
            AnalyticsCenter.SendEvent("HUB_EDIT_PROFILE");
            // Gender and birthdate are passed through unchanged from the loaded profile, and the
            // picture sent is the serialized NewProfileImage. The page closes only on success; a
            // failure is logged and the page stays open.
            Account.UpdateUser(Slug.text, FirstName.text, LastName.text, mySelf.Gender, mySelf.Birthdate, NewProfileImage)
                .Then(result => ClosePage())
                .Catch(UnityEngine.Debug.LogError);
        }

        public void Logout()
        {
            AnalyticsCenter.SendEvent("HUB_LOGOUT");
            Loader.SetActive(true);
            Account.Logout();
            // The anonymous account is created after logging out. AfterInit then re-runs the page
            // setup before the loader is hidden and the page is closed.
            Account.CreateAnonymous()
                .Then(response =>
                {
                    AfterInit();
                    Loader.SetActive(false);
                    ClosePage();
                });
        }
    }
    [System.Serializable]
    public class ErrorObject
    {
        public Text Slug;
        public Text FirstName;
        public Text LastName;
        public Text MainField;

        /// <summary>
        /// Field numbers 0, 1 and 2 put an asterisk on the slug, first-name and last-name labels.
        /// Numbers above 2 change nothing, not even the message, while negative numbers match no
        /// case but still set the message.
        /// </summary>
        public void SetError(string error, int fieldNumber)
        {
            if (fieldNumber > 2) return;
            switch (fieldNumber)
            {
                case 0:
                    Slug.text = "*";
                    break;
                case 1:
                    FirstName.text = "*";
                    break;
                case 2:
                    LastName.text = "*";
                    break;
            }
            MainField.text = error;
        }

        /// <summary>
        /// Clears every label, but only the slug label gets its color set back.
        /// </summary>
        public void Reset(Color defaultSlug)
        {
            Slug.text = string.Empty;
            Slug.color = defaultSlug;
            FirstName.text = string.Empty;
            LastName.text = string.Empty;
            MainField.text = string.Empty;
        }
    }
}
