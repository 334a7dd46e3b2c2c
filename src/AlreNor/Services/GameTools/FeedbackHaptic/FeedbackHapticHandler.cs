/*
 * Maps haptic feedback requests onto the device vibrator. Trigger runs Init, which creates five
 * generators once, then triggers the requested type by its integer value. The native-style methods
 * are empty except trigger, which vibrates only when EnableForAndroid is set and the type value is
 * 3 or higher. Each wrapper logs first when Debug is true.
 */
using UnityEngine;

namespace AlreNor.Services.GameTools.FeedbackHaptic
{
    public static class FeedbackHapticHandler
    {

        /// <summary>
        /// Off by default. While off, Trigger only logs, and IsSupportedForPlateform reports false.
        /// </summary>
        public static bool EnableForAndroid = false;

        /// <summary>
        /// Set after the first Init, so the generators are created only once.
        /// </summary>
        static bool _feedbackGeneratorsSetUp;

        public static bool Debug = true;

        #region Native Function

        static void _instantiateFeedbackGenerator(int id) { }
        static void _prepareFeedbackGenerator(int id) { }
        static void _triggerFeedbackGenerator(int id, bool advanced)
        {
            if (EnableForAndroid == false) return;
            // Lower type values never vibrate. Handheld.Vibrate takes no strength argument, so all
            // values of 3 and above feel the same.
            if (id >= 3)
            {
                Handheld.Vibrate();
            }
        }
        static void _releaseFeedbackGenerator(int id) { }

        #endregion

        public static bool IsSupportedForPlateform
        {
            get
            {
                return EnableForAndroid;
            }
        }


        /// <summary>
        /// Perform haptic feedback (vibrate) of a certain type
        /// </summary>
        /// <param name="feedbackHapticType">Haptic type.</param>
        public static void Trigger(FeedbackHapticType feedbackHapticType)
        {
            Init();
            TriggerFeedbackGenerator((int)feedbackHapticType, false);
        }

        static void Init()
        {
            if (_feedbackGeneratorsSetUp)
                return;
            // Creates ids 0 through 4; Trigger uses the type value passed to it as the id.
            for (var i = 0; i < 5; i++)
            {
                InstantiateFeedbackGenerator(i);
            }
            _feedbackGeneratorsSetUp = true;
        }

        static void InstantiateFeedbackGenerator(int id)
        {
            if (Debug)
            {
                UnityEngine.Debug.Log("Instantiate iOS feedback generator " + (FeedbackHapticType)id);
            }
            _instantiateFeedbackGenerator(id);
        }

        static void PrepareFeedbackGenerator(int id)
        {
            if (Debug)
            {
                UnityEngine.Debug.Log("Prepare iOS feedback generator " + (FeedbackHapticType)id);
            }
            _prepareFeedbackGenerator(id);
        }

        static void TriggerFeedbackGenerator(int id, bool advanced)
        {
            if (Debug)
            {
                UnityEngine.Debug.Log("Trigger iOS feedback generator " + (FeedbackHapticType)id + ", advanced mode: " + advanced);
            }
            _triggerFeedbackGenerator(id, advanced);
        }

        static void ReleaseFeedbackGenerator(int id)
        {
            if (Debug)
            {
                UnityEngine.Debug.Log("Release iOS feedback generator " + (FeedbackHapticType)id);
            }
            _releaseFeedbackGenerator(id);
        }
    }
}
