/*
 * Builds the achievement list from a CSV text asset bundled under Resources. LoadAchievements
 * reads the header and then each row, and BuildAchievement turns a row into a configured
 * Achievement through Achievement.Create. Each call replaces the list, so every row subscribes a
 * fresh achievement to its event source.
 */
using System.IO;
using System.Collections.Generic;
using CsvHelper;
using UnityEngine;
using System;

namespace EvmeLor.Achievements
{
    public static class AchievementsManager
    {
		#region properties

		public static List<Achievement> Achievements { get; private set; }

		#endregion

		#region load methods

		public static void LoadAchievements()
        {
			Achievements = new List<Achievement>();

			// load achievements from config
			TextAsset textAsset = (TextAsset)Resources.Load("Data/Achievements", typeof(TextAsset));
            var buffer = new MemoryStream(textAsset.bytes);

            using (var csv = new CsvReader(new StreamReader(buffer)))
            {
                // CsvHelper needs a Read before ReadHeader so that the header row is loaded as the
                // current record.
                csv.Read();
                csv.ReadHeader();
                while (csv.Read())
                {
                    var achievement = BuildAchievement(csv);
                    // A row whose event type has no factory case adds a null entry here.
                    Achievements.Add(achievement);
                }
            }			
        }

		private static Achievement BuildAchievement(CsvReader record)
		{
			string nativeAchievementIdField = string.Empty;
			nativeAchievementIdField = "Play Games ID";

			// get achievement data from csv
			string name = record.GetField("Achievement Name");
			string nativeAchievementId = record.GetField<string>(nativeAchievementIdField);
			int maximumValue = record.GetField<int>("Quantity or Number");
			string achievementId = record.GetField<string>("Game Center Reference Name");
			string eventType = record.GetField<string>("Event Type");
			string parameter1 = record.GetField<string>("Parameter1");
			// An empty cell becomes null, which the subclass constructors treat as no requirement.
			if (String.IsNullOrEmpty(parameter1))
			    {
			    parameter1 = null;
			    }

			// The cell must match an EventType member name exactly; otherwise Enum.Parse throws
			// and loading stops.
			EventType enumEventType = (EventType)Enum.Parse(typeof(EventType), eventType);
			Achievement achievement = Achievement.Create(enumEventType, parameter1);

			if (achievement != null)
			{
				achievement.Name = name;
				achievement.CurrentValue = 0;
				achievement.MaxValue = maximumValue;
				achievement.NativeAchievementId = nativeAchievementId;
				achievement.AchievementId = achievementId;
			}
			else
			{
				Logger.LogWarning("Achievement not found for achievement ID #" + achievementId);
			}

			return achievement;
		}

		#endregion
    }
}
