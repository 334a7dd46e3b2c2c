// Stand-in for the Unity engine (UnityEngine.Video): VideoPlayer as a holder of its settings; nothing is downloaded or decoded. Not the real engine.
namespace UnityEngine.Video
{
	public enum VideoSource
	{
		VideoClip = 0,
		Url = 1
	}

	public enum VideoAspectRatio
	{
		NoScaling = 0,
		FitVertically = 1,
		FitHorizontally = 2,
		FitInside = 3,
		FitOutside = 4,
		Stretch = 5
	}

	public enum VideoAudioOutputMode
	{
		None = 0,
		AudioSource = 1,
		Direct = 2
	}

	// Prepare counts as done at once when there is a url.
	public class VideoPlayer : Behaviour
	{
		public VideoSource source { get; set; }
		public string url { get; set; }
		public bool isLooping { get; set; }
		public bool playOnAwake { get; set; } = true;
		public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
		public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.AudioSource;
		public RenderTexture targetTexture { get; set; }
		public Camera targetCamera { get; set; }
		public long frame { get; set; }
		public bool isPrepared { get; private set; }
		public bool isPlaying { get; private set; }

		public void SetDirectAudioMute(ushort trackIndex, bool mute)
		{
		}

		public void Prepare()
		{
			isPrepared = !string.IsNullOrEmpty(url);
		}

		public void Play()
		{
			Prepare();
			isPlaying = isPrepared;
		}

		public void Pause()
		{
			isPlaying = false;
		}
	}
}
