/*
 * Tracks the countdown to the next costume award across eight tiers, reading and writing the award
 * time and tier through the statistics service. Every change of schedule goes through UpdateTimer,
 * which stores the new time and tier and replaces the pending notification with one due at that
 * time. Reset advances to the next tier and its delay, ReduceTimer pulls the award earlier by a
 * tier percentage, and FastForward spends currency to make the award due now. Display code polls
 * RemainingTime, TimerText and GetState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvmeLor;
using EvmeLor.UI;

namespace EvmeLor {
  public class CostumeTimer: ICostumeTimer {
    public enum TimerState {
      COSTUME_READY,
      ALL_UNLOCKED,
      SHOW_TIMER
    }
    ////////////////////////////////////////////////////////////////////////////
    // Variables

    private IStatistics _stats;
    private IInventory _inventory;
    private INotifications _notificationManager;

    public class Tier {
      public int tier;
      public TimeSpan rewardDelay;
      /// <summary>
      /// Fraction of rewardDelay that ReduceTimer removes; 0.15 means 15%.
      /// </summary>
      public decimal reductionPercentage;
      public int priceToPayOff;
    }

    ////////////////////////////////////////////////////////////////////////////
    // Properties

    public bool IsCostumeReady {
      get { return CostumeTimerReady(); }
    }

    public bool HasCostumeAvailable {
      get { return _inventory.UnownedCostumes.Count > 0; }
    }

    public Tier NextTier {
      // At the highest tier (8) there is no next tier, so this falls back to the current one and
      // Reset keeps repeating its 23-hour delay.
      get { return Tiers.FirstOrDefault(t => t.tier == (_stats.CurrentCostumeTier + 1)) ?? CurrentTier; }
    }

    public Tier CurrentTier {
      get { return Tiers.FirstOrDefault(t => t.tier == _stats.CurrentCostumeTier); }
    }

    public int CurrentFastForwardPayout {
      get {
        // Uses the price of the shortest tier delay at least as long as the time left, or the
        // longest tier's price if none is that long. Example: 3 hours left matches tier 6 (2500),
        // 90 minutes matches tier 5 (1250), and 30 minutes matches tier 4, whose price is 0, so
        // CanFastForward is false.
        var orderedTiers = Tiers.OrderBy(t => t.rewardDelay);
        var result = orderedTiers.FirstOrDefault(t => t.rewardDelay >= RemainingTime);

        return result != null ? result.priceToPayOff : orderedTiers.Last().priceToPayOff;
      }
    }

    public List<Tier> Tiers { get; private set; }

    public TimeSpan RemainingTime {
        get {
            return _stats.NextCostumeAward - DateTime.Now;
        }
    }

    public bool CanFastForward {
      get { return CurrentFastForwardPayout > 0; }
    }

    public bool IsFastForwarding { get; private set; }

    ////////////////////////////////////////////////////////////////////////////
    // Constructors

    public CostumeTimer()
          : this(StatsManager.instance, GoodsManager.Instance, GameObject.Find("Core/Notifications").GetComponent<NotificationManager>())
      {
      }

    public CostumeTimer(IStatistics stats, IInventory inventory, INotifications notifications) {
      Tiers = BuildTiers();
      _stats = stats;
      _inventory = inventory;
      _notificationManager = notifications;

    }

    ////////////////////////////////////////////////////////////////////////////
    // Public Methods
    public String TimerText() {
      var time = RemainingTime;
      var minutes = time.Minutes;
      var hours = time.Hours;

      // Past the award time the components are negative; minutes are floored at zero so the text
      // reads "0m".
      if (minutes < 0) {
        minutes = 0;
      }

      // Leftover seconds round the minutes up, which can carry into an hour. Example: 1h59m30s
      // becomes 1h60m, then "2h".
      if (time.Seconds > 0) {
        minutes++;
      }

      if (minutes == 60) {
        hours++;
        minutes = 0;
      }

      if (hours > 0) {
        if (minutes == 0) {
          return String.Format("{0}h", hours);
        }

        return String.Format("{0}h{1}m", hours, minutes);
      }

      return String.Format("{0}m", minutes);
    }

    public void OnGameStart() {
      // On a first run with no tier yet, the award is made due immediately at tier 1.
      if (_stats.CurrentCostumeTier == 0 && _stats.NeverClaimedPrize) {
        UpdateTimer(DateTime.Now, 1);
      }
    }

    public TimerState GetState() {
      // Running out of costumes takes precedence over a ready timer.
      if (!HasCostumeAvailable) {
        return TimerState.ALL_UNLOCKED;
      }

      if (CostumeTimerReady()) {
        return TimerState.COSTUME_READY;
      }

      return TimerState.SHOW_TIMER;
    }

    public void Reset() {
      var tier = NextTier;
      // Moves stats to the next tier and schedules its award one full delay from now, ending any
      // fast-forward.
      UpdateTimer(DateTime.Now + tier.rewardDelay, tier.tier);
      IsFastForwarding = false;
    }

    public void FastForward() {
      var cost = CurrentFastForwardPayout;

      if (cost < 0) {
        Logger.LogWarning("Cost of fastforward timer cannot be zero!");
        return;
      }

      // Currency is spent only when the balance covers the cost; the award then becomes due now
      // without changing tier. Otherwise a modal shows both amounts.
      if (GoodsManager.GetCurrencyAmount() >= (uint)cost) {
        AnalyticsLogger.LogEvent("Fast Forward Costume Countdown");
        IsFastForwarding = true;
        GoodsManager.ModifyCurrencyAmount(-cost);
        UIManager.UpdateWallet();
        UpdateTimer(DateTime.Now, CurrentTier.tier);
      } else {
          var gameText = string.Format("You need <color=white>{0:N0} Monies</color> but you only have <color=white>{1:N0} Monies</color>.", cost, GoodsManager.GetCurrencyAmount());
          GameObject camera = GameObject.Find("UI Camera (Overlay)").gameObject;
          var modal = new GenericModal("Oops!", gameText, camera, true);
          modal.Open();
      }
    }

    public void ReduceTimer() {
      var tier = CurrentTier;
      // Moves the stored award earlier by the tier's delay times its percentage, computed in
      // decimal. Example: tier 4 (1 hour, 0.10) brings it 6 minutes closer.
      var lifted = _stats.NextCostumeAward.AddMilliseconds((double)((decimal)tier.rewardDelay.TotalMilliseconds * (tier.reductionPercentage * -1)));
      UpdateTimer(lifted, tier.tier);
    }

    ////////////////////////////////////////////////////////////////////////////
    // Private Methods

    private bool CostumeTimerReady() {
      return DateTime.Now >= _stats.NextCostumeAward;
    }

    private TimeSpan TimeLeftUntilCostume() {
      return _stats.NextCostumeAward - DateTime.Now;
    }

    private void UpdateTimer(DateTime nextAward, int nextTier) {
      _stats.ProcessCostumeTimerChange(nextAward, nextTier);
      _notificationManager.ClearNotifications();
      _notificationManager.AddNotification("Costume Ready!", "Your next costume is ready to be claimed! Feed the Goatsie!", nextAward);
    }

    private List<Tier> BuildTiers() {

      return new List<Tier> {
        new Tier {
          // Tier 1 leaves every field at its default: zero delay, zero reduction and no
          // fast-forward price.
          tier = 1
        },
        new Tier {
          tier = 2,
          rewardDelay = new TimeSpan(0, 6, 0),
          reductionPercentage = 0.15m
        },
        new Tier {
          tier = 3,
          rewardDelay = new TimeSpan(0, 12, 0),
          reductionPercentage = 0.13m
        },
        new Tier {
          tier = 4,
          rewardDelay = new TimeSpan(1, 0, 0),
          reductionPercentage = 0.10m
        },
        new Tier {
          tier = 5,
          rewardDelay = new TimeSpan(2, 0, 0),
          reductionPercentage = 0.08m,
          priceToPayOff = 1250
        },
        new Tier {
          tier = 6,
          rewardDelay = new TimeSpan(6, 0, 0),
          reductionPercentage = 0.06m,
          priceToPayOff = 2500
        },
        new Tier {
          tier = 7,
          rewardDelay = new TimeSpan(12, 0, 0),
          reductionPercentage = 0.05m,
          priceToPayOff = 3750
        },
        new Tier {
          tier = 8,
          rewardDelay = new TimeSpan(23, 0, 0),
          reductionPercentage = 0.03m,
          priceToPayOff = 5000
        }
      };
    }
  }

}
