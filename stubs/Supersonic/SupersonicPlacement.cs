// Stand-in for the Supersonic ad SDK's placement: a named ad slot with its reward.
public class SupersonicPlacement
{
	readonly string _name;
	readonly string _rewardName;
	readonly int _rewardAmount;

	internal SupersonicPlacement(string name, string rewardName, int rewardAmount)
	{
		_name = name;
		_rewardName = rewardName;
		_rewardAmount = rewardAmount;
	}

	public string getPlacementName() { return _name; }

	public string getRewardName() { return _rewardName; }

	public int getRewardAmount() { return _rewardAmount; }
}
