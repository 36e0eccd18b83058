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
		public static void Log(object message, Object context) => Log(message);
		public static void LogWarning(object message) => Console.Error.WriteLine("[Warning] " + Text(message));
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogError(object message) => Console.Error.WriteLine("[Error] " + Text(message));
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogException(Exception exception) => Console.Error.WriteLine("[Exception] " + exception);
		public static void LogException(Exception exception, Object context) => LogException(exception);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) LogError("Assertion failed: " + Text(message)); }
		static string Text(object m) => m?.ToString() ?? "Null";
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

	public static partial class Application
	{
		public static string persistentDataPath { get { var p = EngineLoop.PersistentDataPath; Directory.CreateDirectory(p); return p; } }
		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static string temporaryCachePath { get { var p = Path.Combine(EngineLoop.PersistentDataPath, "cache"); Directory.CreateDirectory(p); return p; } }
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static bool isEditor => false;
		public static bool isMobilePlatform => true;
		public static string version => "1.0";
		public static string identifier => "com.example.game";
		public static int targetFrameRate { get; set; } = -1;
		public static void Quit()
		{
			EngineLoop.SendMessageToAll("OnApplicationQuit");
			EngineLoop.QuitRequested = true;
		}
	}

	// Kept in <persistentDataPath>/PlayerPrefs.txt, written through on each change.
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;
		static string loadedFrom;
		static string File => Path.Combine(EngineLoop.PersistentDataPath, "PlayerPrefs.txt");

		internal static void Unload() { prefs = null; loadedFrom = null; }
		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs != null && loadedFrom == EngineLoop.PersistentDataPath) return prefs;
				prefs = new Dictionary<string, object>();
				loadedFrom = EngineLoop.PersistentDataPath;
				if (System.IO.File.Exists(File))
					foreach (var line in System.IO.File.ReadAllLines(File))
					{
						var p = line.Split('\t');
						if (p.Length != 3) continue;
						string key = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
						prefs[key] = p[0] == "i" ? int.Parse(v) : p[0] == "f" ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : (object)v;
					}
				return prefs;
			}
		}

		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (var kv in Prefs)
			{
				string kind = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string v = kv.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString();
				sb.Append(kind).Append('\t').Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(Uri.EscapeDataString(v)).Append('\n');
			}
			Directory.CreateDirectory(EngineLoop.PersistentDataPath);
			System.IO.File.WriteAllText(File, sb.ToString());
		}
		static void Set(string key, object value) { Prefs[key] = value; Save(); }
		static T Get<T>(string key, T fallback) => Prefs.TryGetValue(key, out var v) && v is T t ? t : fallback;

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }
	}

	public class TextAsset : Object
	{
		byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes, string name) { data = bytes; this.name = name; }
		public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
		public byte[] bytes => data;
		public override string ToString() => text;
	}

	// Text files under <AppContext.BaseDirectory>/Resources are TextAssets; any other asset is a blank placeholder.
	public static class Resources
	{
		static readonly string[] textExtensions = { ".csv", ".txt", ".json", ".bytes", ".xml" };
		static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
		internal static void ClearCache() => cache.Clear();
		static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type systemTypeInstance)
		{
			var type = systemTypeInstance ?? typeof(Object);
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
			if (asset == null)
			{
				if (type == typeof(Object) || type == typeof(GameObject)) asset = GameObject.CreateAsset(name);
				else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) asset = GameObject.CreateAsset(name).AddComponentCore(type, true);
				else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
				{
					asset = (Object)Activator.CreateInstance(type);
					asset.name = name;
				}
			}
			return cache[(path, type)] = asset;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var found = new List<T>();
			var dir = Path.Combine(Root, path);
			if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
				foreach (var f in Directory.GetFiles(dir))
					if (Array.IndexOf(textExtensions, Path.GetExtension(f)) >= 0)
						found.Add(Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/')));
			return found.ToArray();
		}
	}
}
