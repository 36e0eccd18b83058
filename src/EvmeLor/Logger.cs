/*
 * Sends messages, warnings and errors to the Unity console, each shown only when LogLevel is at or
 * below that message's level. The format and object overloads build a string first, then pass it
 * to the plain-string method for that level.
 */
using System;
using RSG;
using UnityEngine;

namespace EvmeLor
{
	public static class Logger
	{
		static Logger()
		{
			// The static constructor runs once, on first use of Logger, so unhandled promise
			// errors are reported only after some Logger member has been touched.
			Promise.UnhandledException += (sender, e) =>
			{
				LogError(e.Exception);
			};
		}

		public static LoggingLevel LogLevel { get; set; }

		public static void Log(string message)
		{
			if (LogLevel <= LoggingLevel.Standard) {
				Debug.Log(message);
			}
		}

		public static void Log(string format, params object[] values)
		{
			Log(String.Format(format, values));
		}

		public static void Log(object value)
		{
			// A null value is skipped and logs nothing.
			if (value != null) {
				Log(value.ToString());
			}
		}

		public static void LogWarning(string message)
		{
			if (LogLevel <= LoggingLevel.Warnings) {
				Debug.LogWarning(message);
			}
		}

		public static void LogWarning(string format, params object[] values)
		{
			LogWarning(String.Format(format, values));
		}

		public static void LogError(Exception ex)
		{
			LogError(ex.ToString());
		}

		public static void LogError(string message)
		{
			if (LogLevel <= LoggingLevel.Errors) {
				Debug.LogError(message);
			}
		}

		public static void LogError(string format, params object[] values)
		{
			LogError(String.Format(format, values));
		}
	}
}
