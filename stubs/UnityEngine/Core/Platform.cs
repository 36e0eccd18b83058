// Stand-in for Unity's Debug, Application, PlayerPrefs, Resources and TextAsset: console, data folder and files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Console.Out.WriteLine(Text(message));
		public static void LogWarning(object message) => Console.Error.WriteLine("[Warning] " + Text(message));
		public static void LogError(object message) => Console.Error.WriteLine("[Error] " + Text(message));
		public static void LogException(Exception exception) => Console.Error.WriteLine("[Exception] " + exception);
		static string Text(object m) => m?.ToString() ?? "Null";
	}

	public static partial class Application
	{
		public static string persistentDataPath { get { var p = EngineLoop.PersistentDataPath; Directory.CreateDirectory(p); return p; } }
		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static string temporaryCachePath { get { var p = Path.Combine(EngineLoop.PersistentDataPath, "cache"); Directory.CreateDirectory(p); return p; } }
	}

	// Kept in <persistentDataPath>/PlayerPrefs.txt (a "key<TAB>value" line each), written through on each change.
	public static class PlayerPrefs
	{
		static Dictionary<string, int> prefs;
		static string loadedFrom;
		static string File => Path.Combine(EngineLoop.PersistentDataPath, "PlayerPrefs.txt");

		internal static void Unload() { prefs = null; loadedFrom = null; }
		static Dictionary<string, int> Prefs
		{
			get
			{
				if (prefs != null && loadedFrom == EngineLoop.PersistentDataPath) return prefs;
				prefs = new Dictionary<string, int>();
				loadedFrom = EngineLoop.PersistentDataPath;
				if (System.IO.File.Exists(File))
					foreach (var line in System.IO.File.ReadAllLines(File))
					{
						var p = line.Split('\t');
						if (p.Length == 2) prefs[p[0]] = int.Parse(p[1]);
					}
				return prefs;
			}
		}

		public static void SetInt(string key, int value)
		{
			Prefs[key] = value;
			var sb = new StringBuilder();
			foreach (var kv in Prefs) sb.Append(kv.Key).Append('\t').Append(kv.Value).Append('\n');
			Directory.CreateDirectory(EngineLoop.PersistentDataPath);
			System.IO.File.WriteAllText(File, sb.ToString());
		}
		public static int GetInt(string key) => Prefs.TryGetValue(key, out var v) ? v : 0;
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
	}

	public class TextAsset : Object
	{
		byte[] data;
		public TextAsset() { data = new byte[0]; }  // the blank placeholder Resources.Load makes
		internal TextAsset(byte[] bytes, string name) { data = bytes; this.name = name; }
		public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
		public byte[] bytes => data;
	}

	// Text files under <AppContext.BaseDirectory>/Resources are TextAssets; any other asset is a blank placeholder.
	public static class Resources
	{
		static readonly string[] textExtensions = { ".csv", ".txt", ".json" };
		static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
		internal static void ClearCache() => cache.Clear();
		static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type type)
		{
			if (cache.TryGetValue((path, type), out var hit) && hit != null) return hit;
			Object asset = null;
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (type.IsAssignableFrom(typeof(TextAsset)))
				foreach (var ext in textExtensions)
					if (File.Exists(Path.Combine(Root, path + ext)))
					{
						asset = new TextAsset(File.ReadAllBytes(Path.Combine(Root, path + ext)), name);
						break;
					}
			// Unity's Resources.Load gives null when no asset is at the path. Here a missing asset
			// of type Object or GameObject, or of any concrete type with a parameterless
			// constructor, becomes a new blank one. So a null check on the result does not catch
			// the missing asset for those types.
			if (asset == null)
			{
				if (type == typeof(Object) || type == typeof(GameObject)) asset = GameObject.CreateAsset(name);
				else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
				{
					asset = (Object)Activator.CreateInstance(type);
					asset.name = name;
				}
			}
			return cache[(path, type)] = asset;
		}

		// The game loads only art (sprites) this way, and no art is here.
		public static T[] LoadAll<T>(string path) where T : Object => new T[0];
	}
}
