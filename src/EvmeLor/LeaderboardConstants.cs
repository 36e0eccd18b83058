/*
 * Holds one leaderboard id string each for high score, most coins in a match, most coins of all
 * time, highest wave and highest level.
 */
namespace EvmeLor
{
	public class LeaderboardConstants
	{
		public const string HIGH_SCORE = "YOUR_LEADERBOARD_ID_HIGH_SCORE";
		public const string MOST_COINS_IN_MATCH = "YOUR_LEADERBOARD_ID_MOST_COINS_IN_MATCH";
		public const string MOST_COINS_ALL_TIME = "YOUR_LEADERBOARD_ID_MOST_COINS_ALL_TIME";
		public const string HIGHEST_WAVE = "YOUR_LEADERBOARD_ID_HIGHEST_WAVE";
		public const string HIGHEST_LEVEL = "YOUR_LEADERBOARD_ID_HIGHEST_LEVEL";
	}
}
