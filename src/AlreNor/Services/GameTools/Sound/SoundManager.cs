/*
 * Keeps a static registry of playing AlreNorAudioSource components grouped by SoundType, plus a
 * mute flag for Music and FX. Every Play overload builds or wraps an AlreNorAudioSource and passes
 * it to Play(AlreNorAudioSource). That method applies the type's mute flag before playback starts
 * and then registers the source. Stop, Pause and Resume act on single registered sources, while
 * the filter overloads walk every registered source through AffectAllFilteredAudio. Type-wide mute
 * calls update both the flag and the live sources, so sounds started later inherit the setting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using AlreNor.Services.GameTools.Sound.models;

namespace AlreNor.Services.GameTools.Sound
{
    /// <summary>
    /// Plays sounds through audio mixers while handling muting at the same time.
    /// </summary>
    public static class SoundManager
    {
        /// <summary>
        /// Warning logged when Stop or Pause receives a source that is not in _activeSounds.
        /// </summary>
        public static readonly string AUDIO_SOURCE_IS_NOT_REGISTERED = "AUDIO SOURCE IS NOT REGISTERED";

        /// <summary>
        /// Mute state per type, read by Play and ChangeAudioOn; a type without an entry here makes
        /// those indexer lookups throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<SoundType, bool> _mutedType = new Dictionary<SoundType, bool>()
        {
            { SoundType.Music, false },
            { SoundType.FX, false }
        };
        /// <summary>
        /// Registry of started sources; a type's list is created the first time a source of that
        /// type is played or moved in, and membership here is what IsSourceRegistered checks.
        /// </summary>
        private static Dictionary<SoundType, List<AlreNorAudioSource>> _activeSounds = new Dictionary<SoundType, List<AlreNorAudioSource>>();

        /// <summary>
        /// Stays null until ChangeSnapshot is first called, and nothing else assigns it.
        /// </summary>
        public static IdentifiedSnapshot ActiveSnapshot { get; private set; }
        public static bool IsFXMuted => _mutedType[SoundType.FX];
        public static bool IsMusicMuted => _mutedType[SoundType.Music];

        #region PLAY

        /// <summary>
        /// Creates a fresh GameObject at the given world position to host the source, so each call
        /// produces its own object.
        /// </summary>
        public static AlreNorAudioSource Play(Vector3 position, IdentifiedAudioClip audioClip, AudioMixerGroup audioMixer = null, Action<AlreNorAudioSource> onEnd = null)
        {
            GameObject newAudioObject = new GameObject();
            newAudioObject.transform.position = position;
            AlreNorAudioSource alreNorAudioSource = newAudioObject.AddComponent<AlreNorAudioSource>();
            alreNorAudioSource.Init(audioClip, audioMixer, onEnd: onEnd);
            return Play(alreNorAudioSource);
        }

        /// <summary>
        /// Hosts the source on a new child of parent, so the sound's object is attached under
        /// parent's transform.
        /// </summary>
        public static AlreNorAudioSource Play(GameObject parent, IdentifiedAudioClip audioClip, AudioMixerGroup audioMixer = null, Action<AlreNorAudioSource> onEnd = null)
        {
            GameObject newAudioObject = new GameObject();
            newAudioObject.transform.SetParent(parent.transform);
            AlreNorAudioSource alreNorAudioSource = newAudioObject.AddComponent<AlreNorAudioSource>();
            alreNorAudioSource.Init(audioClip, audioMixer, onEnd: onEnd);
            return Play(alreNorAudioSource);
        }

        /// <summary>
        /// Overwrites whatever clip the AudioSource already held before wrapping it.
        /// </summary>
        public static AlreNorAudioSource Play(AudioSource audioSource, AudioClip audioClip, SoundType type, Action<AlreNorAudioSource> onEnd = null)
        {
            audioSource.clip = audioClip;
            return Play(audioSource, type, onEnd);
        }

        /// <summary>
        /// Adds the wrapper component to the AudioSource's existing GameObject and builds the clip
        /// descriptor from audioSource.clip, using the clip's name as its ID, so clip must be
        /// non-null.
        /// </summary>
        public static AlreNorAudioSource Play(AudioSource audioSource, SoundType type, Action<AlreNorAudioSource> onEnd = null)
        {
            GameObject newAudioObject = audioSource.gameObject;
            AlreNorAudioSource alreNorAudioSource = newAudioObject.AddComponent<AlreNorAudioSource>();
            alreNorAudioSource.Init(new IdentifiedAudioClip(audioSource.clip, audioSource.clip.name, type), audioSource: audioSource, onEnd: onEnd);
            return Play(alreNorAudioSource);
        }

        /// <summary>
        /// Muting before Play means a sound of a muted type starts silent; registration follows,
        /// and a missing list for the type is created first.
        /// </summary>
        public static AlreNorAudioSource Play(AlreNorAudioSource alreNorAudioSource)
        {
            alreNorAudioSource.gameObject.name = alreNorAudioSource.ID;

            if (_mutedType[alreNorAudioSource.Clip.Type])
            {
                alreNorAudioSource.Mute();
            }

            alreNorAudioSource.Play();

            if (!_activeSounds.ContainsKey(alreNorAudioSource.Clip.Type))
            {
                _activeSounds.Add(alreNorAudioSource.Clip.Type, new List<AlreNorAudioSource>());
            }
            _activeSounds[alreNorAudioSource.Clip.Type].Add(alreNorAudioSource);

            return alreNorAudioSource;
        }

        #endregion

        #region STOP

        /// <summary>
        /// Calls Stop only when the source reports it is not already stopped, then drops it from
        /// the registry so later Stop, Pause or Resume calls on it log or ignore it.
        /// </summary>
        public static void Stop(AlreNorAudioSource audioSource)
        {
            if (IsSourceRegistered(audioSource))
            {
                if (!audioSource.IsStopped)
                {
                    audioSource.Stop();
                }

                _activeSounds[audioSource.Clip.Type].Remove(audioSource);
            }
            else
            {
                Debug.LogWarning(AUDIO_SOURCE_IS_NOT_REGISTERED);
            }
        }

        /// <summary>
        /// Matches against every registered source of every type; see AffectAllFilteredAudio.
        /// </summary>
        public static void Stop(Func<AlreNorAudioSource, bool> filter)
        {
            AffectAllFilteredAudio(filter, (audioSource) => audioSource.Stop());
        }

        #endregion

        #region PAUSE

        /// <summary>
        /// Returns the same source for chaining, whether or not it was registered.
        /// </summary>
        public static AlreNorAudioSource Pause(AlreNorAudioSource audioSource)
        {
            if (IsSourceRegistered(audioSource))
            {
                audioSource.Pause();
            }
            else
            {
                Debug.LogWarning(AUDIO_SOURCE_IS_NOT_REGISTERED);
            }

            return audioSource;
        }

        public static List<AlreNorAudioSource> Pause(Func<AlreNorAudioSource, bool> filter)
        {
          return AffectAllFilteredAudio(filter, (audioSource) => audioSource.Pause());
        }

        #endregion

        #region RESUME

        /// <summary>
        /// A registered source that is not paused, such as one that ended but was never removed, is
        /// restarted with Play; an unregistered source is returned untouched and, unlike Pause,
        /// logs nothing.
        /// </summary>
        public static AlreNorAudioSource Resume(AlreNorAudioSource audioSource)
        {
            if (IsSourceRegistered(audioSource))
            {
                if (audioSource.IsPaused)
                {
                    audioSource.Resume();
                }
                else
                {
                    audioSource.Play();
                }
            }

            return audioSource;
        }

        public static List<AlreNorAudioSource> Resume(Func<AlreNorAudioSource, bool> filter)
        {
            return AffectAllFilteredAudio(filter, (audioSource) => audioSource.Resume());
        }

        #endregion

        #region MUTE

        /// <summary>
        /// The flag is set before muting the live sources so that any Play afterwards also starts
        /// muted.
        /// </summary>
        public static void MuteMusic()
        {
            _mutedType[SoundType.Music] = true;
            Mute(SoundType.Music);
        }

        public static void MuteFX()
        {
            _mutedType[SoundType.FX] = true;
            Mute(SoundType.FX);
        }

        /// <summary>
        /// Order has no effect on the result: each call sets its own flag and mutes only its own
        /// type's list.
        /// </summary>
        public static void MuteAll() { MuteFX(); MuteMusic(); }

        /// <summary>
        /// Mutes the matched sources only; _mutedType is left unchanged, so new sounds of the same
        /// type still play audibly.
        /// </summary>
        public static List<AlreNorAudioSource> Mute(Func<AlreNorAudioSource, bool> filter)
        {
            return AffectAllFilteredAudio(filter, (audioSource) => audioSource.Mute());
        }

        /// <summary>
        /// Does nothing when no source of this type has ever been registered.
        /// </summary>
        private static void Mute(SoundType type)
        {
            if (_activeSounds.ContainsKey(type))
            {
                foreach (AlreNorAudioSource alreNorAudioSource in _activeSounds[type])
                {
                    alreNorAudioSource.Mute();
                }
            }
        }

        #endregion

        #region UNMUTE

        /// <summary>
        /// Clears the flag first so later Play calls leave Music audible, then unmutes every
        /// registered Music source.
        /// </summary>
        public static void UnMuteMusic()
        {
            _mutedType[SoundType.Music] = false;
            UnMute(SoundType.Music);
        }

        public static void UnMuteFX()
        {
            _mutedType[SoundType.FX] = false;
            UnMute(SoundType.FX);
        }

        public static void UnMuteAll() { UnMuteFX(); UnMuteMusic(); }

        /// <summary>
        /// Unmutes matched sources without touching _mutedType, so a type-wide mute still applies
        /// to sounds started later.
        /// </summary>
        public static List<AlreNorAudioSource> UnMute(Func<AlreNorAudioSource, bool> filter)
        {
            return AffectAllFilteredAudio(filter, (audioSource) => audioSource.UnMute());
        }

        private static void UnMute(SoundType type)
        {
            if (_activeSounds.ContainsKey(type))
            {
                foreach (AlreNorAudioSource alreNorAudioSource in _activeSounds[type])
                {
                    alreNorAudioSource.UnMute();
                }
            }
        }

        #endregion

        #region OTHER

        /// <summary>
        /// Each list is copied before iterating because Stop removes the source from that same
        /// list, which would otherwise invalidate the enumerator.
        /// </summary>
        public static void Flush()
        {
            foreach (List<AlreNorAudioSource> list in _activeSounds.Values)
            {
                foreach (AlreNorAudioSource alreNorAudioSource in new List<AlreNorAudioSource>(list))
                {
                    Stop(alreNorAudioSource);
                }
            }
        }

        /// <summary>
        /// timeDelay is the transition time passed to AudioMixerSnapshot.TransitionTo; 0 switches
        /// immediately, and ActiveSnapshot records the target even while the blend is in progress.
        /// </summary>
        public static IdentifiedSnapshot ChangeSnapshot(IdentifiedSnapshot snapshot, int timeDelay = 0)
        {
            snapshot.Snapshot.TransitionTo(timeDelay);
            ActiveSnapshot = snapshot;
            return snapshot;
        }

        /// <summary>
        /// On a type change the source moves lists and takes the new type's mute flag: an FX source
        /// switched to a Music clip while Music is unmuted ends up in the Music list and is
        /// unmuted; with the same type only the clip is replaced.
        /// </summary>
        public static AlreNorAudioSource ChangeAudioOn(AlreNorAudioSource audioSource, IdentifiedAudioClip newAudio)
        {
            if (audioSource.Clip.Type != newAudio.Type)
            {
                _activeSounds[audioSource.Clip.Type].Remove(audioSource);
                if (!_activeSounds.ContainsKey(newAudio.Type))
                {
                    _activeSounds.Add(newAudio.Type, new List<AlreNorAudioSource>());
                }
                _activeSounds[newAudio.Type].Add(audioSource);
                if (_mutedType[newAudio.Type])
                {
                    audioSource.Mute();
                }
                else
                {
                    audioSource.UnMute();
                }
            }

            audioSource.Replace(newAudio);
            return audioSource;
        }

        #endregion
        #region UTILS
        /// <summary>
        /// Iterates a copy of each list so the action may change the registry, and returns the
        /// matched sources in registry order.
        /// </summary>
        private static List<AlreNorAudioSource> AffectAllFilteredAudio(Func<AlreNorAudioSource, bool> filter, Action<AlreNorAudioSource> action)
        {
            List<AlreNorAudioSource> alreNorAudioSources = new List<AlreNorAudioSource>();
            foreach (List<AlreNorAudioSource> list in _activeSounds.Values)
            {
                foreach (AlreNorAudioSource alreNorAudioSource in new List<AlreNorAudioSource>(list))
                {
                    if (filter(alreNorAudioSource))
                    {
                        alreNorAudioSources.Add(alreNorAudioSource);
                        action(alreNorAudioSource);
                    }
                }
            }

            return alreNorAudioSources;
        }

        /// <summary>
        /// ContainsKey is checked first so an unseen type returns false instead of throwing.
        /// </summary>
        private static bool IsSourceRegistered(AlreNorAudioSource audioSource)
        {
            return _activeSounds.ContainsKey(audioSource.Clip.Type) && _activeSounds[audioSource.Clip.Type].Contains(audioSource);
        }

        #endregion
    }
}
