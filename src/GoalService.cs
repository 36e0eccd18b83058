/*
 * Produces a progress goal as a tip by trying the wave, monies, level and costume categories in a
 * fresh random order and keeping the first that still has something left to reach. When every
 * category is complete it returns null.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class GoalService : ITipService
{
    public const string MONIES_FORMAT = "Get {0} monies\nin 1 match!";
    public const string LEVEL_FORMAT = "Get Giblet\nto level {0}!";
    public const string WAVE_FORMAT = "Survive until\nwave {0}!";

    public const string COSTUME_FREE = "Unlock\nfree costumes\nfrom Goatsie!";
    public const string COSTUME_SOME = "Unlock\n10 costumes!";
    public const string COSTUME_ALL = "Unlock\nall costumes!";

    private IStatistics _statsManager;
    private ILevelUp _xpManager;
    private IInventory _inventory;

    private System.Random _random;

    private List<Func<Goal>> _goalCategories = new List<Func<Goal>>();

    private List<int> _moniesTiers = new List<int>() { 100, 250, 500, 1000 };

    private List<int> _levelTiers = new List<int>() { 5, 10, 15, 20, 50, 100 };


    public GoalService(IStatistics statsManager, ILevelUp xpManager, IInventory inventory)
    {
        _statsManager = statsManager;
        _xpManager = xpManager;
        _inventory = inventory;

        _goalCategories.Add(GetWaveGoal);
        _goalCategories.Add(GetCoinGoal);
        _goalCategories.Add(GetLevelGoal);

        _goalCategories.Add(GetCostumeGoal);

        _random = new System.Random();
    }

    public Tip GetTip()
    {
        // Each item gets one random sort key, so every call shuffles the categories anew.
        var ordered = _goalCategories.OrderBy(item => _random.Next());

        Goal goal = null;
        foreach (Func<Goal> category in ordered)
        {
            goal = category();
            if (goal != null)
            {
                break;
            } 
        }

        // The goal is returned as a Tip; a null result lets TipsController fall back to a hint.
        return goal;
    }

    private Goal GetWaveGoal()
    {
        Goal goal = null;

        // Wave goals stop once the best wave reaches 5; a best of 3 asks for wave 4.
        if(_statsManager.highestWave < 5)
        {
            goal = new Goal(string.Format(WAVE_FORMAT, _statsManager.highestWave + 1));
        }

        return goal;
    }

    /// <summary>
    /// Tiers must be ascending. The goal is the first tier above value, and no goal is given once
    /// value reaches the last tier. For example, 300 monies gives a 500 goal, while level 100 gives
    /// null.
    /// </summary>
    private Goal GetGoal(int value, List<int> tiers, string format)
    {
        Goal goal = null;

        if (value < tiers[tiers.Count - 1])
        {
            int nextTier = tiers.FirstOrDefault(i => i > value);
            if(nextTier == 0)
            {
                nextTier = tiers[0];
            }

            string titleText = string.Format(format, nextTier);
            goal = new Goal(titleText);
        }

        return goal;
    }

    private Goal GetCoinGoal()
    {
        return GetGoal(_statsManager.mostCoinsEarnedInASession, _moniesTiers, MONIES_FORMAT);
    }

    private Goal GetLevelGoal()
    {
        return GetGoal(_xpManager.playerLevelInt, _levelTiers, LEVEL_FORMAT);
    }

    private Goal GetCostumeGoal()
    {
        Goal goal = null;

        // Checks run in order, so free upsell claims come before ownership counts; owning every
        // costume yields null.
        if (_statsManager.UpsellClaimCount < 2)
        {
            goal = new Goal(COSTUME_FREE);
        } else if (_inventory.OwnedCostumes.Count < 10)
        {
            goal = new Goal(COSTUME_SOME);
        } else if (_inventory.UnownedCostumes.Count > 0)
        {
            goal = new Goal(COSTUME_ALL);
        }

        return goal;
    }


}
