/*
 * Picks the prize for an opened package. When the costume timer reports a costume ready and
 * available, Roll returns a random unowned costume. Otherwise, for positive package points, it
 * looks up the points' tier and pays that tier's monies prize, plus a peach bonus and a random
 * adjustment, with a floor of 5. The result is a pair [kind, value], or null when neither case
 * applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeLor;
using UnityEngine;

public class PrizeEngine
{
	/// <summary>
	/// _tiers and _moniesPrize are parallel ascending arrays of 15 entries: tier i's point
	/// threshold pays moniesPrize[i].
	/// </summary>
	private static int[] _tiers;
	private static int[] _moniesPrize;
	private static Dictionary<int, int> _peachBonus;

	static PrizeEngine()
	{
		_tiers = new int[] {
			1, 5, 10, 25, 30, 35, 50, 70, 100, 400, 500, 1000, 2500, 5000, 10000
		};

		_moniesPrize = new int[] {
			5, 25, 50, 75, 150, 175, 200, 325, 500, 1000, 2500, 5000, 12500, 25000, 50000
		};

		_peachBonus = new Dictionary<int, int>{
			{1,10},
			{2,25},
			{3,100}
		};
	}

	// 4: Monies
	// 6: Costume

	public static int[] moniesPrize {
		get {
			return _moniesPrize;
		}
	}

	public static int[] tiers {
		get {
			return _tiers;
		}
	}

	public static Dictionary<int,int> peachBonus {
		get {
			return _peachBonus;
		}
	}

    public static int[] Roll(uint packagePoints, int peachesFed, ICostumeTimer costumeTimer, IInventory inventory) 
	{
        int[] result = null;

		if (costumeTimer.IsCostumeReady && costumeTimer.HasCostumeAvailable)
        {
			// Picks a uniform index in 0..Count-1 of the unowned costumes.
			System.Random rnd = new System.Random();
			Costume prize = inventory.UnownedCostumes.ElementAt(rnd.Next(inventory.UnownedCostumes.Count()));
			result= new int[]{(int)Recommendation.Costume, (int)prize.Type};
        }
		else if (packagePoints > 0) 
		{
			int tier = FindTier (packagePoints);
			// Every listed prize is positive, so val is 100. rndN is then 1..100 and the monies
			// branch is taken.
			int val = (moniesPrize[tier] > 0)? 100 : 0;
			int min = 0;
			int max = val;
			int rndN = UnityEngine.Random.Range (0, max-min) + 1;

			if (rndN <= max - min) {
				result = new int[]{ (int)Recommendation.Monies, moniesPrize [tier] };
			}
			result [1] += CalculatePeachBonus (peachesFed);
			// The integer overload of Range gives -10 to 24. For example, tier 3 (75), two peaches
			// (+25) and -10 give 90.
			result [1] += UnityEngine.Random.Range(-10,25);
			result [1] = Math.Max (5, result [1]);
		}

		return result;
    }

	/// <summary>
	/// Only exactly 1, 2 or 3 peaches earn a bonus; any other count gives 0.
	/// </summary>
	private static int CalculatePeachBonus(int peachCount){
		int val = 0;
		if (_peachBonus.ContainsKey (peachCount)) {
			val += _peachBonus [peachCount];
		}
		return val;
	}

	/// <summary>
	/// Returns the index of the largest threshold not above packagePoints. For 27 points, the first
	/// larger threshold is 30 at index 4, giving tier 3. Points of 10000 or more give the last
	/// index, 14.
	/// </summary>
	private static int FindTier(uint packagePoints)
	{
		int tier = 0;
		var found = false;
		for (var i = 0; i < _tiers.Length; i++)
		{
			if (packagePoints < _tiers[i])
			{
				tier = i - 1;
				found = true;
				break;
			}
		}

		if (!found)
		{
			tier = PrizeEngine.tiers.Length - 1;
		}

		return tier;
	}
}
