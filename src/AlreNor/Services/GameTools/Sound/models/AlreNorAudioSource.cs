/*
 * Wraps one AudioSource and clip for SoundManager, tracks pause, stop and mute state, and destroys
 * its own GameObject when playback ends. Play starts a check every 0.33 seconds that calls Stop
 * once the source has finished. Stop unregisters from SoundManager, halts the check and the audio,
 * runs OnEnd and destroys the object. An Init overload must run before the other methods, since
 * they use AudioSource.
 */
using System;
using AlreNor.Services.DevTools;
using UnityEngine;
using UnityEngine.Audio;

namespace AlreNor.Services.GameTools.Sound.models {

    [Serializable]
    public class AlreNorAudioSource : MonoBehaviour {
        public string ID;
        public AudioSource AudioSource;
        public IdentifiedAudioClip Clip;
        public Action<AlreNorAudioSource> OnEnd;

        private Sequence _stopSequence;
        
        public AlreNorAudioSource(AudioSource audioSource, SoundType type, string id = null) {
            Init(audioSource, type, id);
        }

        public bool IsPaused { get; private set; }

        public bool IsStopped { get; private set; }

        public bool IsMuted { get; private set; }

        public AlreNorAudioSource Init(AudioSource audioSource, SoundType type, string id = null) {
            AudioSource = audioSource;
            // The clip's ID is built from its name: a clip named Jump becomes Clip_Jump.
            Clip = new IdentifiedAudioClip(audioSource.clip, "Clip_" + audioSource.clip.name, type);
            ID = id;
            IsPaused = false;
            IsStopped = false;
            return this;
        }

        public AlreNorAudioSource Init(IdentifiedAudioClip audioClip, AudioMixerGroup audioMixer = null, AudioSource audioSource = null, Action<AlreNorAudioSource> onEnd = null) {
            
            if (!audioSource) {
                audioSource = gameObject.AddComponent<AudioSource>();
            }

            Clip = audioClip;
            audioSource.clip = audioClip.AudioClip;
            // The ID is this prefix, then the mixer name if a mixer is given, then the clip ID.
            // Mixer Music with clip Theme gives AlreNorAudioSource_MusicTheme.
            ID = "AlreNorAudioSource_";
            if (audioMixer != null) {
                audioSource.outputAudioMixerGroup = audioMixer;
                ID += audioMixer.name;
            }
            AudioSource = audioSource;
            ID += Clip.ID;
            
            OnEnd = onEnd;

            IsPaused = false;
            IsStopped = false;

            return this;
        }

        public void Play() {
            AudioSource.Play();

            // Created once per instance, so Replace and Resume can call Play again without
            // stacking checks.
            if (_stopSequence == null) {
                _stopSequence = Sequence.Create();
                _stopSequence
                    .AddAction(() => {
                        // Time back at zero while not playing is taken as the clip having ended; a
                        // source paused mid-clip keeps a non-zero time and is left alone.
                        if (AudioSource.time == 0 &&
                            !AudioSource.isPlaying) {
                            Stop();
                        }
                    })
                    .RunRepeat(-1, repeateRate: 0.33f);
            }
        }

        public void Stop() {
            // The guard makes Stop run once: Destroy below triggers OnDestroy, which calls Stop
            // again and returns here.
            if (IsStopped) return;
            IsStopped = true;
            SoundManager.Stop(this);
            if (_stopSequence != null) {
                _stopSequence.StopNow();
            }
            AudioSource.Stop();
            if (OnEnd != null) {
                OnEnd(this);
            }
            Destroy(gameObject);
        }

        public void Replace(IdentifiedAudioClip newAudio) {
            AudioSource.Stop();
            AudioSource.clip = newAudio.AudioClip;
            Clip = newAudio;
            Play();
        }

        public void Pause() {
            if (IsPaused) return;
            IsPaused = true;
            AudioSource.Pause();
        }

        public void Resume() {
            // A paused source resumes where it stopped; one that is neither paused nor playing is
            // started again through Play.
            if (IsPaused) {
                IsPaused = false;
                AudioSource.UnPause();
            } else if (!AudioSource.isPlaying) {
                Play();
            }
        }

        public void Mute() {
            // Muting is independent of the pause and stop state.
            AudioSource.mute = true;
            IsMuted = true;
        }

        public void UnMute() {
            AudioSource.mute = false;
            IsMuted = false;
        }

        private void OnDestroy() {
            Stop();
        }

        public override string ToString() {
            return "AlreNorAudioSource{" +
                   "\nID : " + ID +
                   ",\nAudioSource : " + AudioSource +
                   ",\nIdentifiedAudioClip : " + Clip +
                   "\nIsPaused : " + IsPaused +
                   "\nIsStopped : " + IsStopped +
                   "\nOnEnd : " + OnEnd +
                   "}";
        }
    }
}
