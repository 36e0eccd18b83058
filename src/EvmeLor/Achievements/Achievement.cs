/*
 * Base type for achievements. A static factory maps an event type to a concrete subclass bound to
 * a singleton event source. That subclass's event handler updates CurrentValue, and Save reports
 * the resulting percentage to SocialManager. Progress is clamped to MaxValue, and completion means
 * reaching it.
 */
using System;
using CsvHelper;
using UnityEngine;

namespace EvmeLor.Achievements
{
	[Serializable]
	public abstract class Achievement
	{
		/// <summary>
		/// Only validates the source and does not store it. Because this runs before subclass
		/// constructors, their event subscriptions never see a null source.
		/// </summary>
		public Achievement(IEventSource eventSource)
		{
			// ensure we have an event source
			if (eventSource == null)
				throw new ArgumentNullException("No event source provided.");
		}

		#region static methods

		/// <summary>
		/// Returns null for any event type without a case here. parameter1 is passed only to
		/// subclasses that filter on it.
		/// </summary>
		public static Achievement Create(EventType eventType, string parameter1)
		{
			Achievement achievement = null;

			switch (eventType)
			{
				case EventType.WaveUp:
					achievement = new WaveUpAchievement(XPManager.Instance);
					break;
				case EventType.LevelUp:
					achievement = new LevelUpAchievement(XPManager.Instance);
					break;
				case EventType.Death:
					achievement = new DeathAchievement(StatsManager.instance, parameter1);
					break;
				case EventType.Coin:
					achievement = new CoinAchievement(StatsManager.instance);
					break;
				case EventType.VisitStore:
					achievement = new VisitStoreAchievement(UIManager.Instance);
					break;
				case EventType.TimeOfDay:
					achievement = new TimeOfDayAchievement(LightingManager.instance, parameter1);
					break;
				case EventType.CompleteTutorial:
					achievement = new CompleteTutorialAchievement(StatsManager.instance);
					break;
				case EventType.WatchAd:
					achievement = new WatchAdAchievement(AdManager.instance);
					break;
				case EventType.OpenApp:
					achievement = new OpenAppAchievement(SocialManager.Instance);
					break;
				case EventType.PurchaseVirtualGood:
					achievement = new PurchaseVirtualGoodAchievement(UIManager.Instance, parameter1);
					break;
				case EventType.UsePowerUp:
					achievement = new UsePowerUpAchievement(GameLoop.player, parameter1);
					break;
				case EventType.BlockWithPowerUp:
					achievement = new BlockWithPowerUpAchievement(GameLoop.player, parameter1);
					break;
				case EventType.AuthToGameService:
					achievement = new GameServiceAchievement(SocialManager.Instance);
					break;
				case EventType.Share:
					achievement = new ShareAchievement(SocialManager.Instance, parameter1);
					break;
			}

			return achievement;
		}

		#endregion

		#region properties
		
		public int CurrentValue
		{
			get { return _currentValue; }
			// Clamps against MaxValue as it is at the time of the set: with MaxValue 10, assigning
			// 15 stores 10, and raising MaxValue later does not restore the excess.
			set { 
				if (value > MaxValue)
				{
					_currentValue = MaxValue;
				}
				else
				{
					_currentValue = value;
				}
			}
		}

		public int MaxValue { get; set; }

		public float PercentCompleted 
		{ 
			// Example: CurrentValue 3 of MaxValue 4 gives 75.
			get { return ((float)CurrentValue) / MaxValue * 100; }
		}

		public bool Completed 
		{ 
			get { return CurrentValue >= MaxValue; }
    }

    public string AchievementId { get; set; }

		public string NativeAchievementId { get; set; }

		public string Name { get; set; }

		#endregion

		/// <summary>
		/// Subclasses call this after each progress change.
		/// </summary>
		public void Save()
		{
			SocialManager.ReportProgress(NativeAchievementId, PercentCompleted);
		}

		#region private members

		private int _currentValue;

		#endregion
	}
}
