/*
 * Scene-side front end to SoundManager: its inspector lists of mixers, snapshots and clip
 * categories let callers name audio by string IDs. Awake publishes the component as the static
 * Instance, and every static lookup reads that Instance, so those methods need a woken component
 * first. Play resolves the optional mixer ID and the clip category, then hands them to
 * SoundManager with a world position; most other static methods forward directly. Update copies
 * SoundManager's mute flags into public fields each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using AlreNor.Services.GameTools.Sound.models;

namespace AlreNor.Services.GameTools.Sound
{
    /// <summary>
    /// Plays sounds through audio mixers while handling muting at the same time.
    /// </summary>
    public class SoundManagerComponent : MonoBehaviour
    {
        /// <summary>
        /// Logged by Play when a mixer ID is given but matches no entry in Mixers.
        /// </summary>
        public static string INVALID_AUDIO_MIXER_ID_ERROR = "INVALID AUDIO MIXER ID";
        public static string INVALID_AUDIO_SNAPSHOT_ID_ERROR = "INVALID AUDIO SNAPSHOT ID";
        /// <summary>
        /// Logged by Play when the category lookup returns null, meaning no category has that ID.
        /// </summary>
        private static string INVALID_AUDIO_CLIP_KEY_ERROR = "INVALID AUDIO CLIP KEY";
        /// <summary>
        /// Thrown, not logged, by GetIdentifiedClip when a multi-clip category has no clip with the
        /// requested ID.
        /// </summary>
        private static string INVALID_AUDIO_CLIP_ID_ERROR = "INVALID AUDIO CLIP ID";

        [FormerlySerializedAs("snapshots")]
        [Header("Audio Mixer Snapshots")]
        public List<IdentifiedSnapshot> Snapshots;
        /// <summary>
        /// Assigned in Awake; if several components wake, the last one wins.
        /// </summary>
        public static SoundManagerComponent Instance;

        /// <summary>
        /// Initial values come from SoundManager's current state when the component is created.
        /// </summary>
        [Header("Muting setting")]
        public bool MusicIsMuted = SoundManager.IsMusicMuted;
        public bool FXIsMuted = SoundManager.IsFXMuted;

        /// <summary>
        /// Searched in list order by GetIdentifiedMixer, so the first entry with a given ID is
        /// used.
        /// </summary>
        [FormerlySerializedAs("mixers")]
        [Header("Audio Mixer Groups")]
        public List<IdentifiedMixer> Mixers = new List<IdentifiedMixer>();

        /// <summary>
        /// Each category groups clips under one key; GetIdentifiedClip picks one clip from a
        /// category.
        /// </summary>
        [Header("Audio Clips")]
        public List<AudioClipsCategory> AudioClips = new List<AudioClipsCategory>();

        private void Awake()
        {
            Instance = GetComponent<SoundManagerComponent>();
        }

        /// <summary>
        /// Mirrors SoundManager's flags every frame; nothing in this class reads these fields back,
        /// so editing them does not mute anything.
        /// </summary>
        private void Update()
        {
            MusicIsMuted = SoundManager.IsMusicMuted;
            FXIsMuted = SoundManager.IsFXMuted;
        }

        #region UTILS
        
        /// <summary>
        /// Returns null with an error log for an unknown mixer or category; a null mixer ID skips
        /// the mixer lookup and passes a null group to SoundManager.
        /// </summary>
        public static AlreNorAudioSource Play(string audioClipCategory, string audioClipID = null, Transform position = null, string audioMixerGroupID = null)
        {

            AudioMixerGroup audioMixer = null;
            if (audioMixerGroupID != null)
            {
                IdentifiedMixer identifiedMixer = GetIdentifiedMixer(audioMixerGroupID);
                audioMixer = identifiedMixer != null ? identifiedMixer.Mixer : null;
                if (audioMixer == null)
                {
                    Debug.LogError(INVALID_AUDIO_MIXER_ID_ERROR);
                    return null;
                }
            }

            IdentifiedAudioClip audioClip = GetIdentifiedClip(audioClipCategory, audioClipID);
            if (audioClip == null)
            {
                Debug.LogError(INVALID_AUDIO_CLIP_KEY_ERROR);
                return null;
            }

            // Without a transform the sound plays at this component's position; only the position
            // is used, so the sound does not follow the transform.
            var audioPosition = position != null ? position.position : Instance.transform.position;
            return SoundManager.Play(audioPosition, audioClip, audioMixer);
        }

        public static void Stop(AlreNorAudioSource alreNorAudioSource)
        {
            SoundManager.Stop(alreNorAudioSource);
        }

        public static void Stop(Func<AlreNorAudioSource, bool> filter)
        {
            SoundManager.Stop(filter);
        }

        public static AlreNorAudioSource Pause(AlreNorAudioSource alreNorAudioSource)
        {
            return SoundManager.Pause(alreNorAudioSource);
        }

        public static AlreNorAudioSource Resume(AlreNorAudioSource playedSound)
        {
            return SoundManager.Resume(playedSound);
        }

        public static void MuteAll()
        {
            SoundManager.MuteAll();
        }

        public static void MuteMusic()
        {
            SoundManager.MuteMusic();
        }

        public static void MuteFX()
        {
            SoundManager.MuteFX();
        }

        public static void UnMuteAll()
        {
            SoundManager.UnMuteAll();
        }

        public static void UnMuteMusic()
        {
            SoundManager.UnMuteMusic();
        }

        public static void UnMuteFX()
        {
            SoundManager.UnMuteFX();
        }

        /// <summary>
        /// ID must match an entry in Snapshots, since the resolved snapshot is dereferenced by
        /// SoundManager.ChangeSnapshot.
        /// </summary>
        public static IdentifiedSnapshot ChangeSnapshot(string ID, int timeDelay = 0)
        {
            var identifedSnapshot = GetIdentifiedSnapshot(ID);
            return SoundManager.ChangeSnapshot(identifedSnapshot, timeDelay);
        }

        /// <summary>
        /// Resolves the clip with the same random-or-by-ID rules as Play before SoundManager swaps
        /// it and re-files the source by type.
        /// </summary>
        public static AlreNorAudioSource ChangeAudioOn(AlreNorAudioSource audioSource, string newAudioCatégory, string newAudioId = null)
        {
            var identifedClip = GetIdentifiedClip(newAudioCatégory, newAudioId);
            return SoundManager.ChangeAudioOn(audioSource, identifedClip);
        }

        /// <summary>
        /// Retrieves an identified mixer
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static IdentifiedMixer GetIdentifiedMixer(string ID)
        {
            foreach (IdentifiedMixer mixer in Instance.Mixers)
            {
                if (mixer.ID == ID)
                {
                    return mixer;
                }
            }

            return null;
        }

        public static IdentifiedSnapshot GetIdentifiedSnapshot(string ID)
        {
            foreach (IdentifiedSnapshot snapshot in Instance.Snapshots)
            {
                if (snapshot.ID == ID)
                {
                    return snapshot;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null only when no category matches key. With more than one clip and no ID, one
        /// is chosen at random: for 3 clips Next(0, 3) yields index 0, 1 or 2. With more than one
        /// clip and an ID, an unmatched ID throws. With a single clip, that clip is returned even
        /// if ID names another.
        /// </summary>
        public static IdentifiedAudioClip GetIdentifiedClip(string key, string ID = null)
        {
            // A new generator is created per call, and it is used only for the random pick.
            System.Random randomIterator = new System.Random();
            foreach (AudioClipsCategory audioClipsCategory in Instance.AudioClips)
            {
                if (audioClipsCategory.ID == key)
                {
                    if (audioClipsCategory.AudioClips.Count > 1 && ID == null)
                    {
                        return audioClipsCategory.AudioClips[randomIterator.Next(0, audioClipsCategory.AudioClips.Count)];
                    }
                    else
                    {
                        if (audioClipsCategory.AudioClips.Count > 1 && ID != null)
                        {
                            foreach (var audioClip in audioClipsCategory.AudioClips)
                            {
                                if (audioClip.ID == ID)
                                {
                                    return audioClip;
                                }
                            }

                            throw new Exception(INVALID_AUDIO_CLIP_ID_ERROR);
                        }

                        return audioClipsCategory.AudioClips[0];
                    }
                }
            }

            return null;
        }

        #endregion
    }
}
