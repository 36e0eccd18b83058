using System;
using System.IO;
using UnityEngine;

namespace EvmeLor
{
	/// <summary>
	/// Sends a picture and the share text through the Android share sheet. The sheet does not tell
	/// which app was picked, so a share that opened is reported as ShareType.Other.
	/// </summary>
	public static class NativeShare
	{
		public static event Action<bool, ShareType> NativeShareComplete;

		/// <summary>
		/// With no picture at the path nothing opens, and the share is reported as failed.
		/// </summary>
		public static void Share(GamePhase phase, string imagePath)
		{
			bool result = File.Exists(imagePath);
			Logger.Log("NativeShare.Share from " + phase + ": " + imagePath + " found: " + result);
			if (result)
			{
				AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
				AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", intentClass.GetStatic<string>("ACTION_SEND"));
				AndroidJavaObject uri = new AndroidJavaClass("android.net.Uri").CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);
				intent.Call<AndroidJavaObject>("setType", "image/png");
				intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uri);
				intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), SocialManager.status);
				AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intent, "Share");
				AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
				activity.Call("startActivity", chooser);
			}

			if (NativeShareComplete != null)
				NativeShareComplete(result, result ? ShareType.Other : ShareType.None);
		}
	}
}
