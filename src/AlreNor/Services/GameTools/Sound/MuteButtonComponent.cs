/*
 * Toggles one sound category and shows its state as a sprite on the required Image. Update
 * re-reads SoundManager's mute flags every frame and overwrites IsMute, so SoundManager's state
 * wins. The flag set by Mute or UnMute lasts only until the next frame. OnClick toggles based on
 * IsMute.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.GameTools.Sound {
    [RequireComponent(typeof(Image))]
    public class MuteButtonComponent : MonoBehaviour {

        public MuteType ActiveMute;
        public bool IsMute;
        public Sprite MuteSoundImage;
        public Sprite UnMuteSoundImage;

        void Update() {
            IsMute = false;
            // All counts as muted only when both FX and music are muted.
            if (ActiveMute == MuteType.All && SoundManager.IsFXMuted && SoundManager.IsMusicMuted) {
                IsMute = true;
            } else if (ActiveMute == MuteType.FX && SoundManager.IsFXMuted) {
                IsMute = true;
            } else if (ActiveMute == MuteType.Music && SoundManager.IsMusicMuted) {
                IsMute = true;
            }

            updateUI();
        }

        private void updateUI() {
            Image image = gameObject.GetComponent<Image>();
                // The sprite shows the other state's image: a muted button shows UnMuteSoundImage.
                if (IsMute) {
                    image.sprite = UnMuteSoundImage;
                } else {
                    image.sprite = MuteSoundImage;
                }
        }

        public void Mute() {
            switch (ActiveMute) {
                case MuteType.All:
                    SoundManager.MuteAll();
                    break;
                case MuteType.Music:
                    SoundManager.MuteMusic();
                    break;
                case MuteType.FX:
                    SoundManager.MuteFX();
                    break;
            }
            // Set directly so the sprite changes at once rather than on the next Update.
            IsMute = true;
            updateUI();
        }

        public void UnMute() {
            switch (ActiveMute) {
                case MuteType.All:
                    SoundManager.UnMuteAll();
                    break;
                case MuteType.Music:
                    SoundManager.UnMuteMusic();
                    break;
                case MuteType.FX:
                    SoundManager.UnMuteFX();
                    break;
            }
            IsMute = false;
            updateUI();

        }

        public void OnClick() {
            if (IsMute) {
                UnMute();
            } else {
                Mute();
            }
        }

        public enum MuteType {
            Music = 0,
            FX = 1,
            All = 2,
        }
    }
}
