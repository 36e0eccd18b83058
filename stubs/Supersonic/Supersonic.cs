// Stand-in for the Supersonic rewarded-video ad SDK's agent: a host whose videos are always there.
// Its answers come on later frames of the engine loop, as the SDK's callbacks do.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Supersonic
{
	// This stand-in's own placement settings: reward name and amount per placement name.
	static readonly Dictionary<string, int> MoniesByPlacement = new Dictionary<string, int>
	{
		{ "ResultsScreen3", 30 }, { "InShop4", 40 }, { "ResultsScreen4", 40 },
		{ "ResultsScreen5", 50 }, { "ResultsScreen6", 60 }, { "InShop6", 60 },
	};

	bool _videoAvailable;

	Supersonic()
	{
	}

	public static Supersonic Agent { get; } = new Supersonic();

	public void start()
	{
	}

	public void shouldTrackNetworkState(bool track)
	{
	}

	public void onPause()
	{
	}

	public void onResume()
	{
	}

	/// Succeeds on the next frame, and the video becomes available.
	public void initRewardedVideo(string appKey, string userId)
	{
		Later(() =>
		{
			_videoAvailable = true;
			SupersonicEvents.RaiseInitSuccess();
			SupersonicEvents.RaiseAvailabilityChanged(true);
		});
	}

	public bool isRewardedVideoAvailable()
	{
		return _videoAvailable;
	}

	/// Null for a placement this stand-in does not know, as the SDK gives.
	public SupersonicPlacement getPlacementInfo(string placementName)
	{
		int amount;
		return MoniesByPlacement.TryGetValue(placementName, out amount) ? new SupersonicPlacement(placementName, "Monies", amount) : null;
	}

	/// The video opens, rewards and closes, each on a later frame.
	public void showRewardedVideo(string placementName)
	{
		var placement = getPlacementInfo(placementName);
		Later(() =>
		{
			SupersonicEvents.RaiseOpened();
			Later(() =>
			{
				SupersonicEvents.RaiseRewarded(placement);
				Later(SupersonicEvents.RaiseClosed);
			});
		});
	}

	// Runs work at the start of the next frame. EngineLoop.Reset drops it with the other handlers.
	static void Later(Action work)
	{
		Action tick = null;
		tick = () =>
		{
			EngineLoop.FrameStarted -= tick;
			work();
		};
		EngineLoop.FrameStarted += tick;
	}
}
