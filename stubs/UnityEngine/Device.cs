// Stand-in for Unity's device and platform surface: Screen, SystemInfo, the network state and
// OpenURL of Application, and the Android bridge (AndroidJavaClass/AndroidJavaObject). No device is
// behind them; they keep what was set or asked where a host or test can read it.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ScreenOrientation { LandscapeLeft = 3, Landscape = 3 }
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }

	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return "Android OS 10 / API-29"; } }
	}

	public static partial class Application
	{
		/// Not Unity API: every URL passed to OpenURL, in order.
		public static readonly List<string> OpenedURLs = new List<string>();

		/// Settable here, so a host or test can take the device offline.
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static void OpenURL(string url)
		{
			OpenedURLs.Add(url);
		}
	}

	public class AndroidJavaObject
	{
		/// Not Unity API: every constructor ("<init>"), call and static read made, in order.
		public static readonly List<(string className, string method, object[] args)> Calls = new List<(string, string, object[])>();

		// What `getId` answers (the advertising id).
		const string AdvertisingId = "38400000-8cf0-11bd-b23e-10b96e40000d";

		readonly string className;

		public AndroidJavaObject(string className, params object[] args) : this(className, args, true) { }

		protected AndroidJavaObject(string className, object[] args, bool record)
		{
			this.className = className;
			if (record) Calls.Add((className, "<init>", args));
		}

		public void Call(string methodName, params object[] args)
		{
			Call<object>(methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			Calls.Add((className, methodName, args));
			return Answer<T>(methodName);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Call<T>(methodName, args);
		}

		public T GetStatic<T>(string fieldName)
		{
			return Call<T>(fieldName);
		}

		// An object answer is a new object named after the member; a string one is the advertising id
		// for getId and the member's name otherwise; any other type has its default.
		static T Answer<T>(string member)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(member, null, false);
			if (typeof(T) == typeof(string)) return (T)(object)(member == "getId" ? AdvertisingId : member);
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, null, false) { }
	}
}
