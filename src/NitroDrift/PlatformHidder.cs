/*
 * Destroys its own game object at startup unless the flag for the running platform is set; any
 * platform other than iOS and WebGL is checked against the Android flag.
 */
using UnityEngine;

namespace NitroDrift
{
    public class PlatformHidder : MonoBehaviour
    {
        public bool showOnIOS;
        public bool showOnAndroid;
        public bool showOnWebGL;

        public void Awake()
        {
            perform(Application.platform == RuntimePlatform.IPhonePlayer ? showOnIOS : Application.platform == RuntimePlatform.WebGLPlayer ? showOnWebGL : showOnAndroid);
        }

        void perform(bool b)
        {
            if (!b)
            {
                Destroy(gameObject);
            }
        }

    }
}
