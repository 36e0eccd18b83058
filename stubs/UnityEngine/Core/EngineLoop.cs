// Stand-in for Unity's player loop (EngineLoop is not Unity API: the host and tests drive frames with it),
// plus Time, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Step advances Time by the given delta, scaled by timeScale for time and deltaTime. It raises
	/// FrameStarted, then runs Start, FixedUpdate, Update, due Invokes, frame and seconds
	/// coroutines, LateUpdate and end-of-frame coroutines, and last destroys queued objects that
	/// are due. Behaviours get these messages only while live, a flag RefreshBehaviour sets from
	/// the object's activity and enabled state, sending Awake, OnEnable and OnDisable as it
	/// changes. Messages are found by reflection and cached per type and name, and their exceptions
	/// are logged rather than thrown.
	/// </summary>
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		/// <summary>
		/// Here this follows the stepped clock and does not change within a frame, unlike Unity,
		/// where it reads real time.
		/// </summary>
		public static float realtimeSinceStartup => unscaledTime;
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, EndOfFrame, Child }
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal Wait wait;
		internal int yieldFrame;
		internal float until;
		internal object waitOn;
		internal Coroutine parent;
		internal bool done;
	}

	public static class EngineLoop
	{
		static readonly List<GameObject> scene = new List<GameObject>();
		static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
		class InvokeEntry { public MonoBehaviour owner; public string method; public float due; }
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static int suspend;
		static string dataPath;

		/// <summary>Raised at the start of each Step (stand-ins that tick with the frame hook in here).</summary>
		public static event Action FrameStarted;
		/// <summary>The folder Application.persistentDataPath returns.</summary>
		public static string PersistentDataPath
		{
			get => dataPath ??= Path.Combine(Path.GetTempPath(), "engine-standin-data");
			set => dataPath = value;
		}

		public static void Run(int frames, float deltaTime)
		{
			for (int i = 0; i < frames; i++) Step(deltaTime);
		}

		public static void Step(float deltaTime)
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = deltaTime;
			Time.unscaledTime += deltaTime;
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			if (FrameStarted != null)
				foreach (Action a in FrameStarted.GetInvocationList()) Guard(a);
			var snap = behaviours.ToArray();
			foreach (var b in snap)
				if (b.live && !b.started) { b.started = true; Call(b, "Start"); }
			// FixedUpdate runs exactly once per Step whatever the delta, whereas Unity runs it
			// zero or more times a frame on its fixed timestep.
			foreach (var b in snap) if (b.live && b.started) Call(b, "FixedUpdate");
			foreach (var b in snap) if (b.live && b.started) Call(b, "Update");
			RunInvokes();
			RunCoroutines(Coroutine.Wait.Frame);
			foreach (var b in snap) if (b.live && b.started) Call(b, "LateUpdate");
			RunCoroutines(Coroutine.Wait.EndOfFrame);
			foreach (var d in destroyQueue.ToArray())
				if (d.due <= Time.time) { destroyQueue.Remove(d); Object.DestroyImmediate(d.obj); }
		}

		/// <summary>Destroys every scene object and clears time, queued work, PlayerPrefs' cache and FrameStarted handlers.</summary>
		public static void Reset()
		{
			foreach (var go in scene.ToArray())
				if (go != null && go.transform.parent == null) Guard(() => Object.DestroyImmediate(go));
			scene.Clear(); behaviours.Clear(); coroutines.Clear(); destroyQueue.Clear(); invokes.Clear();
			suspend = 0;
			Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0f;
			Time.timeScale = 1f; Time.frameCount = 0;
			FrameStarted = null;
			PlayerPrefs.Unload();
			Resources.ClearCache();
		}

		/// <summary>Sends a message (e.g. OnApplicationPause) to every active MonoBehaviour in the scene.</summary>
		public static void SendMessageToAll(string method, object arg = null)
		{
			foreach (var b in behaviours.ToArray())
				if (b.live && b is MonoBehaviour mb) Send(mb, method, arg);
		}

		// ---- scene bookkeeping ----
		internal static void Register(GameObject go) => scene.Add(go);
		internal static IEnumerable<GameObject> SceneObjects() => scene.ToArray();

		internal static void AddBehaviour(Behaviour b)
		{
			behaviours.Add(b);
			RefreshBehaviour(b);
		}

		internal static void Refresh(GameObject go)
		{
			if (suspend > 0 || go == null) return;
			foreach (var c in go.components.ToArray())
				if (c is Behaviour b) RefreshBehaviour(b);
			foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
		}

		internal static void RefreshBehaviour(Behaviour b)
		{
			if (suspend > 0 || b.destroyed) return;
			var go = b.gameObject;
			if (go.Running && !b.awoken)
			{
				b.awoken = true;
				Call(b, "Awake");
				if (b.destroyed) return;
			}
			bool shouldLive = go.Running && b.enabledFlag && !b.destroyed;
			if (shouldLive && !b.live) { b.live = true; Call(b, "OnEnable"); }
			else if (!shouldLive && b.live)
			{
				b.live = false;
				Call(b, "OnDisable");
				if (!go.Running && b is MonoBehaviour mb) StopCoroutines(mb, c => true);
			}
		}

		internal static void QueueDestroy(Object obj, float due) => destroyQueue.Add((obj, due));

		internal static void DestroyGameObject(GameObject go)
		{
			go.dying = true;
			Refresh(go);
			DestroyTree(go);
			go.transform.parent?.children.Remove(go.transform);
		}
		static void DestroyTree(GameObject go)
		{
			foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
			go.transform.destroyed = true;
			go.destroyed = true;
			scene.Remove(go);
		}

		internal static void DestroyComponent(Component c)
		{
			if (c is Transform) { Debug.LogError("A Transform is destroyed only with its object."); return; }
			if (c is Behaviour b)
			{
				if (b.live) { b.live = false; Call(b, "OnDisable"); }
				if (b.awoken) Call(b, "OnDestroy");
				behaviours.Remove(b);
				if (b is MonoBehaviour mb) { StopCoroutines(mb, x => true); invokes.RemoveAll(i => i.owner == mb); }
			}
			c.destroyed = true;
			c.gameObject.components.Remove(c);
		}

		// ---- messages ----
		static MethodInfo Find(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out var m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1 && (m == null || mi.GetParameters().Length == 0)) m = mi;
			return methods[(type, name)] = m;
		}

		static void Call(Behaviour b, string message)
		{
			var m = Find(b.GetType(), message);
			if (m == null || m.GetParameters().Length != 0) return;
			var r = Invoke(b, m, null);
			if (r is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e);
		}

		internal static object Send(MonoBehaviour target, string name, object arg)
		{
			var m = Find(target.GetType(), name);
			if (m == null) return null;
			var ps = m.GetParameters();
			return Invoke(target, m, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
		}

		static object Invoke(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		static void Guard(Action a)
		{
			try { a(); } catch (Exception e) { Debug.LogException(e); }
		}

		// ---- invokes ----
		internal static void AddInvoke(MonoBehaviour mb, string method, float delay) =>
			invokes.Add(new InvokeEntry { owner = mb, method = method, due = Time.time + delay });
		static void RunInvokes()
		{
			foreach (var i in invokes.ToArray())
			{
				if (!invokes.Contains(i) || i.due > Time.time) continue;
				invokes.Remove(i);
				if (i.owner != null) Send(i.owner, i.method, null);
			}
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) { Debug.LogError("StartCoroutine: no routine."); return null; }
			if (!owner.gameObject.Running)
			{
				Debug.LogError($"StartCoroutine: '{owner.name}' is inactive.");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (var c in coroutines.ToArray())
				if (c.owner == owner && !c.done && match(c)) Stop(c);
		}
		static void Stop(Coroutine c)
		{
			c.done = true;
			coroutines.Remove(c);
			if (c.wait == Coroutine.Wait.Child && c.waitOn is Coroutine child && child.parent == c) Stop(child);
		}

		static void Advance(Coroutine c)
		{
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (c.done) return;
			if (!more)
			{
				c.done = true;
				coroutines.Remove(c);
				if (c.parent != null && !c.parent.done && c.parent.waitOn == c) Advance(c.parent);
				return;
			}
			var y = c.routine.Current;
			c.yieldFrame = Time.frameCount;
			c.waitOn = y;
			switch (y)
			{
				case WaitForSeconds w: c.wait = Coroutine.Wait.Seconds; c.until = Time.time + w.seconds; break;
				case WaitForEndOfFrame _: c.wait = Coroutine.Wait.EndOfFrame; break;
				case Coroutine co: c.wait = co.done ? Coroutine.Wait.Frame : Coroutine.Wait.Child; break;
				case IEnumerator e:
					var child = StartCoroutine(c.owner, e);
					c.waitOn = child;
					if (child == null || child.done) c.wait = Coroutine.Wait.Frame;
					else { c.wait = Coroutine.Wait.Child; child.parent = c; }
					break;
				default: c.wait = Coroutine.Wait.Frame; break;
			}
		}

		static void RunCoroutines(Coroutine.Wait phase)
		{
			foreach (var c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.owner.destroyed || !c.owner.gameObject.Running) { Stop(c); continue; }
				bool ready;
				switch (c.wait)
				{
					case Coroutine.Wait.EndOfFrame: ready = phase == Coroutine.Wait.EndOfFrame; break;
					case Coroutine.Wait.Seconds: ready = phase == Coroutine.Wait.Frame && Time.frameCount > c.yieldFrame && Time.time >= c.until; break;
					case Coroutine.Wait.Child: ready = phase == Coroutine.Wait.Frame && ((Coroutine)c.waitOn).done; break;
					default: ready = phase == Coroutine.Wait.Frame && Time.frameCount > c.yieldFrame; break;
				}
				if (ready && !c.done) Advance(c);
			}
		}
	}
}
