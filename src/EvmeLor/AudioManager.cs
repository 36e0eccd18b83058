/*
 * Keeps global audio state: a static instance set in Awake, mute flags persisted in PlayerPrefs,
 * and two sources for the current music. Setting soundTrack stops the old source and plays the new
 * one, while soundTrackB is only stored and muted. During Play, Upsell or Costumes, Update hands
 * playback from the main track to B once the main track passes its loop time. It hands back to the
 * main track, at B's position, once B passes its intro time. Those times come from the name of
 * each source's parent object.
 */
using UnityEngine;

namespace EvmeLor
{
	public class AudioManager : MonoBehaviour
	{
		static AudioManager instance;

		public static AudioManager Instance
		{
			get
			{
				return instance;
			}
		}
		
		private AudioSource _soundTrack;
		private AudioSource _soundTrackB;

		public bool isSoundTrackMuted { get; private set; }
		public bool isSoundEffectsMuted { get; private set; }

		public AudioSource soundTrack
		{
			get { return _soundTrack; }
			set
			{
				if (_soundTrack != null)
				{
					_soundTrack.Stop();
				}
				_soundTrack = value;
				if (_soundTrack != null)
				{
					// Music ignores the listener volume, so muting effects by zeroing that volume
					// leaves music playing; music is muted per source instead.
					_soundTrack.ignoreListenerVolume = true;
					_soundTrack.mute = isSoundTrackMuted;
					_soundTrack.Play();
				}
			}
		}

		public AudioSource soundTrackB
		{
			get { return _soundTrackB; }
			set
			{
				_soundTrackB = value;
				if (_soundTrackB != null)
				{
					_soundTrackB.ignoreListenerVolume = true;
					_soundTrackB.mute = isSoundTrackMuted;
				}
			}
		}

		public static void ToggleSoundTrack()
		{
			Instance.isSoundTrackMuted = !Instance.isSoundTrackMuted;
			PlayerPrefs.SetInt("isSoundTrackMuted", Instance.isSoundTrackMuted ? 1 : 0);
			
			// soundTrack is used without a null check here, unlike soundTrackB, so it must already
			// be assigned.
			Instance.soundTrack.mute = Instance.isSoundTrackMuted;
			if (Instance.soundTrackB != null)
			{
				Instance.soundTrackB.mute = Instance.isSoundTrackMuted;
			}
		}

		public static void ToggleSoundEffects()
		{
			Instance.isSoundEffectsMuted = !Instance.isSoundEffectsMuted;
			PlayerPrefs.SetInt("isSoundEffectsMuted", Instance.isSoundEffectsMuted ? 1 : 0);

			// Volume 0 silences every source that does not ignore the listener volume, which
			// leaves out both music sources.
			AudioListener.volume = Instance.isSoundEffectsMuted ? 0 : 1;
		}

		public static void Pause(bool mode)
		{
			// Pauses all audio through the listener; AdManager passes true before a video and
			// false after it closes.
			AudioListener.pause = mode;

		}
		
		public void Awake()
		{
			// Instance stays null until this component has woken.
			instance = this;

			// Missing keys are stored as 0, unmuted, before the flags are read.
			if(!PlayerPrefs.HasKey("isSoundTrackMuted"))
			{
				PlayerPrefs.SetInt("isSoundTrackMuted", 0);
			}
			if(!PlayerPrefs.HasKey("isSoundEffectsMuted"))
			{
				PlayerPrefs.SetInt("isSoundEffectsMuted", 0);
			}

			isSoundTrackMuted = PlayerPrefs.GetInt("isSoundTrackMuted") == 1 ? true : false;
			isSoundEffectsMuted = PlayerPrefs.GetInt("isSoundEffectsMuted") == 1 ? true : false;

			AudioListener.volume = isSoundEffectsMuted ? 0 : 1;
		}

		public void Update()
		{
			if (soundTrack == null || soundTrackB == null)
				return;

			// resolve sound track type and get intro and looping times
			float trackLoopTime = GetTrackLoopTime(soundTrack);
			// The loop time is read from the main track and the intro time from B, each by its own
			// parent's name.
			float trackIntroFadeTime = GetTrackIntroFadeTime(soundTrackB);
			
			switch (GameLoop.phase)
			{
				// Example with both sources under a parent named Play: once the main track passes
				// 38.4 s and B is idle, B starts. After the main track has stopped and B passes
				// 1.509 s, the main track jumps to B's time and takes over.
				case GamePhase.Play:
					// crossfade between loops
					if (soundTrack.isPlaying && soundTrack.time >= trackLoopTime && soundTrackB.isPlaying == false)
					{
						soundTrackB.Play();
					}
					else if (soundTrackB.isPlaying && soundTrackB.time >= trackIntroFadeTime && soundTrack.isPlaying == false)
					{
						// The main track resumes at B's current time, so the music carries on from
						// the point B had reached.
						soundTrack.time = soundTrackB.time;
						soundTrackB.Stop();
						soundTrack.Play();
					}
					break;
				case GamePhase.Upsell:
					// crossfade between loops
					if (soundTrack.isPlaying && soundTrack.time >= trackLoopTime && soundTrackB.isPlaying == false)
					{
						soundTrackB.Play();
					}
					else if (soundTrackB.isPlaying && soundTrackB.time >= trackIntroFadeTime && soundTrack.isPlaying == false)
					{
						soundTrack.time = soundTrackB.time;
						soundTrackB.Stop();
						soundTrack.Play();
					}
					break;
				case GamePhase.Costumes:
					// crossfade between loops
					if (soundTrack.isPlaying && soundTrack.time >= trackLoopTime && soundTrackB.isPlaying == false)
					{
						soundTrackB.Play();
					}
					else if (soundTrackB != null && soundTrackB.isPlaying && soundTrackB.time >= trackIntroFadeTime && soundTrack.isPlaying == false)
					{
						soundTrack.time = soundTrackB.time;
						soundTrackB.Stop();
						soundTrack.Play();
					}
					break;
			}
		}

		/// <summary>
		/// Seconds into each phase's tracks at which the handoffs are checked.
		/// </summary>
		private float playTrackLoopTime
		{
			get { return 38.4f; }
		}
		private float playTrackIntroFadeTime
		{
			get { return 1.509f; }
		}
		private float upsellTrackLoopTime
		{
			get { return 43.989f; }
		}
		private float upsellTrackIntroFadeTime
		{
			get { return 2.585f; }
		}
		private float costumeTrackLoopTime
		{
			get { return 23.363f; }
		}
		private float costumeTrackIntroFadeTime
		{
			get { return 3f; }
		}

		/// <summary>
		/// The parent object's name picks the timing: Costume, Upsell or Play. Any other name gives
		/// 0, so the time check passes as soon as the track plays.
		/// </summary>
		private float GetTrackLoopTime(AudioSource soundtrack)
		{
			if (soundtrack == null)
				return 0f;

			float trackLoopTime = 0f;

			switch (soundtrack.gameObject.transform.parent.name)
			{
				case "Costume":
					trackLoopTime = costumeTrackLoopTime;
					break;
				case "Upsell":
					trackLoopTime = upsellTrackLoopTime;
					break;
				case "Play":
					trackLoopTime = playTrackLoopTime;
					break;
			}

			return trackLoopTime;
		}

		private float GetTrackIntroFadeTime(AudioSource soundtrack)
		{
			if (soundtrack == null)
				return 0f;

			float trackIntroFadeTime = 0f;

			switch (soundtrack.gameObject.transform.parent.name)
			{
				case "Costume":
					trackIntroFadeTime = costumeTrackIntroFadeTime;
					break;
				case "Upsell":
					trackIntroFadeTime = upsellTrackIntroFadeTime;
					break;
				case "Play":
					trackIntroFadeTime = playTrackIntroFadeTime;
					break;
			}

			return trackIntroFadeTime;
		}
	}
}
