/*
 * Wraps the Supersonic rewarded-video SDK for the game. Start initializes the agent with the app
 * key and the device's advertising id, and OnEnable and OnDisable attach and detach handlers for
 * the SDK's static events. When the init-success event arrives, isVideoInitialized is set and a
 * placement is picked from the player's level; Update repeats that pick during play whenever the
 * level changes. ShowRewardVideo stores the caller's callbacks, checks connectivity and
 * availability, pauses audio and starts playback. The SDK's opened, rewarded and closed events
 * then run those callbacks, show the reward through UIManager and raise WatchAd for listeners such
 * as WatchAdAchievement.
 */
using UnityEngine;
using System.Collections;
using System;
using EvmeLor;
using EvmeLor.Network;
using Facebook.Unity;
using System.Collections.Generic;
using Logger = EvmeLor.Logger;

public class AdManager : MonoBehaviour, IEventSource, IWatchAd
{
	/// <summary>
	/// Cached component, filled lazily by the instance getter.
	/// </summary>
	private static AdManager _instance;

	public bool isVideoInitialized = false;
	/// <summary>
	/// Set true by the playback coroutine and cleared by TriggerRewardVideoClosed on close or init
	/// failure; read through IsRewardVideoStillPlaying.
	/// </summary>
	private bool isRewardVideoRunning = false;
	
	/// <summary>
	/// Raised after each completed rewarded video, once the reward display coroutine has been
	/// started.
	/// </summary>
	public event Action WatchAd;

	public static AdManager instance
	{
		get
		{
			if(_instance == null){
				// Looks up the component on the root object named Core the first time it is
				// needed; if no such object exists, Find returns null and the GetComponent call
				// throws.
				_instance = GameObject.Find("/Core").GetComponent<AdManager>();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Reads the advertising id through the Android Java bridge: get the current activity from
	/// UnityPlayer, pass it to AdvertisingIdClient.getAdvertisingIdInfo, then call getId on the
	/// result. The lookup runs again on every read.
	/// </summary>
	private string userId
	{
		get
		{
			string _userId = String.Empty;
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaClass client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
			AndroidJavaObject adInfo = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo",currentActivity);

			_userId = adInfo.Call<string>("getId").ToString();
			
			return _userId;
		}
	}
	
	private string appKey
	{
		get
		{
			return "YOUR_SUPERSONIC_APP_KEY";
		}
	}
 
	/// <summary>
	/// Chosen by GetPlacements from the player's level; ShowRewardVideo plays at this placement's
	/// name, so it must be set before a video is shown.
	/// </summary>
	public SupersonicPlacement storePlacement { get; set; }
	public SupersonicPlacement resultsPlacement { get; private set; }
 
	/// <summary>
	/// Both callbacks are replaced on every ShowRewardVideo call, so only the latest caller's pair
	/// is run by the SDK events.
	/// </summary>
	public Action OnRewardVideoClosed { get; set; }
	public Action OnRewardVideoOpened { get; set; }
    
	/// <summary>
	/// Set true when a reward arrives during the Upsell phase.
	/// </summary>
	public bool HasWatchedVideoRecently { get; set; }

	void Start()
	{
		// Going through instance rather than this initializes whichever AdManager sits on the Core
		// object.
		instance.SupersonicInit();
	}

	void Update()
	{
		GamePhase gamePhase = GameLoop.phase;
		switch(gamePhase)
		{
		case GamePhase.Play:
			// Re-picks the placement on each frame of play for as long as the current and previous
			// levels differ.
			if( XPManager.Instance.playerLevel != XPManager.Instance.playerLevelPrev )
				GetPlacements();
			break;
		default:
			break;
		}
	}
	
	public void SupersonicInit()
	{
		// The agent is started before rewarded video is initialized; readiness is reported later
		// through RewardedVideoInitSuccessEvent, not by these calls.
		Supersonic.Agent.start();
		Supersonic.Agent.initRewardedVideo(appKey, userId);
		Supersonic.Agent.shouldTrackNetworkState(true);

		Logger.Log(string.Format("SUPERSONIC Initialized: {0}, {1}",appKey, userId));
	}

	void OnApplicationPause(bool isPaused)
	{
		if(isPaused) {
			// Forwards app pause and resume to the SDK so it can track the app's lifecycle.
			Supersonic.Agent.onPause();
		}else {
			Supersonic.Agent.onResume();
		}
	}

	public bool IsRewardVideoStillPlaying()
    {
        return isRewardVideoRunning;
    }
	
	void OnEnable()
	{
		//Add Supersonic's Event's Listeners
		SupersonicEvents.onRewardedVideoInitSuccessEvent += RewardedVideoInitSuccessEvent;
		SupersonicEvents.onRewardedVideoInitFailEvent += RewardedVideoInitFailEvent;
		SupersonicEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
		SupersonicEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
		SupersonicEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
		SupersonicEvents.onVideoAvailabilityChangedEvent += VideoAvailabilityChangedEvent;
		SupersonicEvents.onVideoStartEvent += VideoStartEvent;
		SupersonicEvents.onVideoEndEvent += VideoEndEvent;
	}
 
 	void OnDisable()
 	{
		//Remove Supersonic's Event's Listeners
		SupersonicEvents.onRewardedVideoInitSuccessEvent -= RewardedVideoInitSuccessEvent;
		// Each handler added in OnEnable is removed here, so the static SDK events keep no
		// reference to a disabled manager.
		SupersonicEvents.onRewardedVideoInitFailEvent -= RewardedVideoInitFailEvent;
		SupersonicEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
		SupersonicEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
		SupersonicEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
		SupersonicEvents.onVideoAvailabilityChangedEvent -= VideoAvailabilityChangedEvent;
		SupersonicEvents.onVideoStartEvent -= VideoStartEvent;
		SupersonicEvents.onVideoEndEvent -= VideoEndEvent;
	}	
	//Events

	void RewardedVideoInitSuccessEvent()
	{
		Logger.Log("VIDEO: RewardedVideoInitSuccessEvent");
		// ShowRewardVideo refuses to play until this flag is set, and a first placement is picked
		// right away.
		isVideoInitialized = true;
		GetPlacements();
	}
	
	public void GetPlacements()
	{
		// The level is floored before conversion, so a level of 14.7 becomes 14 and falls in the
		// below-15 band.
		int playerLevel = System.Convert.ToInt32(Math.Floor( XPManager.Instance.playerLevel ));

		// Six bands: below 5, 5 to 14, 15 to 29, 30 to 69, 70 to 99, and 100 or more, each mapped
		// to one placement name.
		if( playerLevel < 5 )
			storePlacement = Supersonic.Agent.getPlacementInfo("ResultsScreen3");
		else if ( playerLevel < 15 )
			storePlacement = Supersonic.Agent.getPlacementInfo("InShop4");
		else if ( playerLevel < 30 )
			storePlacement = Supersonic.Agent.getPlacementInfo("ResultsScreen4");
		else if ( playerLevel < 70 )
			storePlacement = Supersonic.Agent.getPlacementInfo("ResultsScreen5");
		else if ( playerLevel < 100 )
			storePlacement = Supersonic.Agent.getPlacementInfo("ResultsScreen6");
		else
			storePlacement = Supersonic.Agent.getPlacementInfo("InShop6");
	}

	private void TriggerRewardVideoClosed()
	{
		// Shared close path: the running flag is cleared before the caller's close callback runs.
		isRewardVideoRunning = false;
		if(OnRewardVideoClosed != null) {
			OnRewardVideoClosed();
		}
	}
	
	
	void RewardedVideoInitFailEvent(SupersonicError error)
	{
		// An init failure also runs the close callback, so a caller waiting on a video is not left
		// waiting.
		TriggerRewardVideoClosed();

		Logger.Log("Init rewarded video error: " + error.ToString());
	}
	
	//Invoked when the RewardedVideo ad view has opened.
	//Your Activity will lose focus. Please avoid performing heavy 
	//tasks till the video ad will be closed.
	void RewardedVideoAdOpenedEvent()
	{
		Logger.Log("RewardedVideoAdOpenedEvent");
		if(OnRewardVideoOpened != null) {
			OnRewardVideoOpened();
		}
	}
	
	//Invoked when the RewardedVideo ad view is about to be closed.
	//Your activity will now regain its focus.
	void RewardedVideoAdClosedEvent()
	{
		TriggerRewardVideoClosed();

		Logger.Log("RewardedVideoAdClosedEvent");
		// Undoes the AudioManager.Pause(true) made in ShowRewardVideo.
		AudioManager.Pause(false);
	}
	
	//Invoked when the user completed the video and should be rewarded. 
	//If using server-to-server callbacks you may ignore this events and wait 
	//for the callback from the supersonic servers.
	void RewardedVideoAdRewardedEvent(SupersonicPlacement placement)
	{
		bool triggerEvent = true;

		// Logged for every reward, not only for rewards earned in the Upsell phase.
		AnalyticsLogger.LogEvent( AnalyticsLogger.EventTypes.UpsellVideoRewarded);
		// In the Upsell phase the reward display is told not to trigger its event, and the
		// recent-watch flag is set instead.
		if( GameLoop.phase == GamePhase.Upsell ) {
			triggerEvent = false;
			HasWatchedVideoRecently = true;
		}

		Logger.Log("RewardedVideoAdRewardedEvent");
		StartCoroutine(UIManager.DisplayAdReward( placement , triggerEvent) );
		
		if(WatchAd != null) {
			WatchAd();
		}
	}

	//Invoked when the video ad availability state has changed.
    //If the video ad is not available it could be due to no internet connection, 
	//or because all videos were watched
	void VideoAvailabilityChangedEvent(bool available)
	{
		Logger.Log("VideoAvailabilityChangedEvent");
	}
	
	//Invoked when the video ad starts playing.
	void VideoStartEvent()
	{
		Logger.Log("VideoStartEvent");
	}
	
	//Invoked when the video ad finishes playing.
	void VideoEndEvent()
	{
		Logger.Log("VideoEndEvent");
	}

	public void ShowRewardVideo(Action onCloseRewardVideo, Action<string> onRewardVideoNotAvailable = null, Action onVideoOpened = null)
	{
		// Callbacks are stored before any check, so even a refused request replaces the ones from
		// an earlier call.
		OnRewardVideoClosed = onCloseRewardVideo;
		OnRewardVideoOpened = onVideoOpened;
		
		// Without internet the no-internet alert is shown and the optional callback gets the
		// NoInternet phrase; the close callback is not run.
		if(!InternetChecker.HasInternet())
		{
			UIManager.OnVideoAdNotAvailable (Constants.PhraseContainer.NoInternet,
				"The action you are attempting \nrequires an active internet \nconnection. Please check your \ndevice settings and try again.\nThank you.");
			if(onRewardVideoNotAvailable != null)
				onRewardVideoNotAvailable(Constants.PhraseContainer.NoInternet);
			return;
		}

		// Playback needs both the SDK's availability and the init-success flag; audio is paused
		// before the video starts.
		if(Supersonic.Agent.isRewardedVideoAvailable() && isVideoInitialized )
		{
			AudioManager.Pause(true);

			// Every phase starts the same coroutine; Store and Upsell also log their own analytics
			// event.
			switch(GameLoop.phase)
			{
			case GamePhase.Store:
				StartCoroutine( ShowRewardVideo() );
				AnalyticsLogger.LogEvent( AnalyticsLogger.EventTypes.WatchVideoFromStore );
				break;
			case GamePhase.Upsell:
				StartCoroutine( ShowRewardVideo() );
				AnalyticsLogger.LogEvent( AnalyticsLogger.EventTypes.UpsellVideoClicked );
				break;
			default:
				StartCoroutine( ShowRewardVideo() );
				break;
			}
		}
		else
		{
			UIManager.OnVideoAdNotAvailable (Constants.PhraseContainer.NoVideo,
				"The action you attempted failed because there was no video. Check settings or try again later.");
			// This callback gets a literal message, unlike the no-internet path, which passes a
			// phrase constant.
			if(onRewardVideoNotAvailable != null)
				onRewardVideoNotAvailable("Video not available!");
		}
	}

	IEnumerator ShowRewardVideo()
	{
		isRewardVideoRunning = true;
		// The running flag is set before the request, and the placement name comes from
		// storePlacement on the shared instance.
		Supersonic.Agent.showRewardedVideo(instance.storePlacement.getPlacementName());
		yield return 0;
		
	}
}
