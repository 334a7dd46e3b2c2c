// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): audio sources keep a play clock; no sound is made. Not the real engine.
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Seconds; set by whoever makes the clip.
		public float length { get; set; }
	}

	// Play starts a clock on unscaled time: the source plays until the clip's length has passed
	// (forever when loop is set), then isPlaying is false and time is back to 0, as in Unity.
	public class AudioSource : Behaviour
	{
		bool _started;
		bool _paused;
		float _startedAt;
		float _pausedAt;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		public bool isPlaying
		{
			get { return _started && !_paused && !Ended(); }
		}

		public float time
		{
			get
			{
				if (!_started || Ended())
					return 0f;
				float elapsed = Elapsed();
				return clip.length > 0f ? elapsed % clip.length : elapsed;
			}
		}

		public void Play()
		{
			_started = clip != null;
			_paused = false;
			_startedAt = Time.unscaledTime;
		}

		public void Stop()
		{
			_started = false;
			_paused = false;
		}

		public void Pause()
		{
			if (!isPlaying)
				return;
			_paused = true;
			_pausedAt = Time.unscaledTime;
		}

		public void UnPause()
		{
			if (!_paused)
				return;
			_paused = false;
			_startedAt += Time.unscaledTime - _pausedAt;
		}

		float Elapsed()
		{
			return (_paused ? _pausedAt : Time.unscaledTime) - _startedAt;
		}

		bool Ended()
		{
			return clip == null || (!loop && Elapsed() >= clip.length);
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
	}

	public class AudioMixerSnapshot : Object
	{
		// Nothing is mixed; the transition has no effect.
		public void TransitionTo(float timeToReach)
		{
		}
	}
}
