// Stand-in for the Supersonic ad SDK's callback events (raised by the Supersonic agent stand-in).
using System;

public static class SupersonicEvents
{
	public static event Action onRewardedVideoInitSuccessEvent;
	public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<bool> onVideoAvailabilityChangedEvent;
	/// <summary>
	/// Never raised in this stub, like onVideoEndEvent; the SDK raises both as a video starts and
	/// ends.
	/// </summary>
	public static event Action onVideoStartEvent;
	public static event Action onVideoEndEvent;

	internal static void RaiseInitSuccess() { onRewardedVideoInitSuccessEvent?.Invoke(); }

	internal static void RaiseAvailabilityChanged(bool available) { onVideoAvailabilityChangedEvent?.Invoke(available); }

	internal static void RaiseOpened() { onRewardedVideoAdOpenedEvent?.Invoke(); }

	internal static void RaiseRewarded(SupersonicPlacement placement) { onRewardedVideoAdRewardedEvent?.Invoke(placement); }

	internal static void RaiseClosed() { onRewardedVideoAdClosedEvent?.Invoke(); }
}
