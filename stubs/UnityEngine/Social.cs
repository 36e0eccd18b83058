// Stand-in for Unity's Social API and the game service behind it: sign-in always succeeds, and the
// progress and scores reported are kept in lists a host or test can read.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement { }

	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public void Authenticate(Action<bool> callback)
			{
				if (callback != null) callback(true);
			}
		}

		public static ILocalUser localUser { get; } = new LocalUser();

		/// Not Unity API: the progress reported, in order.
		public static readonly List<(string achievementID, double progress)> ReportedProgress = new List<(string, double)>();
		/// Not Unity API: the scores reported, in order.
		public static readonly List<(long score, string board)> ReportedScores = new List<(long, string)>();

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			ReportedProgress.Add((achievementID, progress));
			if (callback != null) callback(true);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			ReportedScores.Add((score, board));
			if (callback != null) callback(true);
		}
	}
}
