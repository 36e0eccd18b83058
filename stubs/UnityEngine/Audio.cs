// Stand-in for Unity's audio: nothing is heard. An AudioSource counts as playing until its clip's
// length has passed; AudioListener keeps its volume and pause flag.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		/// Seconds; a placeholder clip has 0. Settable here so a host or test can give one a length.
		public float length { get; set; }
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool mute { get; set; }
		public bool ignoreListenerVolume { get; set; }
		public bool ignoreListenerPause { get; set; }

		bool playing;
		float offset, start;

		float Length { get { return clip != null ? clip.length : 0f; } }

		public bool isPlaying
		{
			get { return playing && Elapsed() < Length; }
		}

		public float time
		{
			get
			{
				if (!playing) return offset;
				float t = Elapsed();
				return Mathf.Min(t, Length);
			}
			// A source whose clip has ended is stopped; setting its time does not start it again.
			set { playing = isPlaying; offset = value; start = Time.unscaledTime; }
		}

		float Elapsed()
		{
			return offset + (Time.unscaledTime - start) * pitch;
		}

		public void Play()
		{
			// A stopped source starts from its time (0 unless set); a playing one restarts.
			if (isPlaying) offset = 0f;
			start = Time.unscaledTime;
			playing = true;
		}

		public void Stop()
		{
			offset = 0f;
			playing = false;
		}

		/// Plays the clip on top of the source without changing its state; nothing is heard.
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
	}
}
