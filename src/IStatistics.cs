using System;

/// <summary>
/// The player statistics that goals and the costume timer read, and the costume timer's state.
/// </summary>
public interface IStatistics
{
	int highestWave { get; }
	int mostCoinsEarnedInASession { get; }
	int UpsellClaimCount { get; }
	bool NeverClaimedPrize { get; }

	int CurrentCostumeTier { get; }
	DateTime NextCostumeAward { get; }
	void ProcessCostumeTimerChange(DateTime nextAward, int nextTier);
}
