// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a host that initializes at once and keeps
// what it was asked to log (app events, purchases, app activations) where a test can read it.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result);

	/// Result of a deferred app link fetch. This host never has a link.
	public interface IAppLinkResult
	{
	}

	public static class FB
	{
		class NoAppLink : IAppLinkResult
		{
		}

		public static readonly List<(string name, float? valueToSum, Dictionary<string, object> parameters)> LoggedEvents =
			new List<(string, float?, Dictionary<string, object>)>();

		public static readonly List<(float amount, string currency, Dictionary<string, object> parameters)> LoggedPurchases =
			new List<(float, string, Dictionary<string, object>)>();

		public static int Activations { get; set; }

		public static bool IsInitialized { get; private set; }

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp()
		{
			Activations++;
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			LoggedEvents.Add((logEvent, valueToSum, parameters));
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			LoggedPurchases.Add((logPurchase, currency, parameters));
		}

		public static class Mobile
		{
			public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback)
			{
				callback?.Invoke(new NoAppLink());
			}
		}
	}
}
