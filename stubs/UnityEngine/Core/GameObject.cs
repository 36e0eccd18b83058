// Stand-in for Unity's GameObject: name, layer, tag, active flag, components, path lookup.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Built objects register with EngineLoop. Activity combines the object's own flag, a dying
	/// mark and every parent's flag, and Running also excludes Resources placeholders and destroyed
	/// objects, which decides which Behaviours EngineLoop runs. Component lookups scan the list in
	/// order, then the children depth first.
	/// </summary>
	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeFlag = true;
		internal bool assetRoot;  // a Resources placeholder: never part of the scene
		internal bool dying;
		Transform xform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			xform = new Transform();
			Attach(xform);
			EngineLoop.Register(this);
			foreach (var t in components) AddComponent(t);
		}
		internal static GameObject CreateAsset(string name)
		{
			EngineLoop.suspend++;
			try { return new GameObject(name) { assetRoot = true }; }
			finally { EngineLoop.suspend--; }
		}

		public Transform transform => xform;
		public GameObject gameObject => this;
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf => activeFlag;
		public bool activeInHierarchy => activeFlag && !dying && (xform.parent == null || xform.parent.gameObject.activeInHierarchy);
		internal bool InScene => !xform.root.gameObject.assetRoot;
		internal bool Running => activeInHierarchy && InScene && !destroyed;

		public void SetActive(bool value)
		{
			if (activeFlag == value) return;
			activeFlag = value;
			EngineLoop.Refresh(this);
		}

		void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			if (c is Transform nt)
			{
				var old = xform;
				nt.gameObject = this;
				nt.CopyPlacement(old);
				components[components.IndexOf(old)] = nt;
				xform = nt;
				old.destroyed = true;
				return nt;
			}
			Attach(c);
			if (c is Behaviour b) EngineLoop.AddBehaviour(b);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type)
		{
			foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() => Collect<T>(false, true, false);
		public T GetComponentInChildren<T>(bool includeInactive = false) { var a = Collect<T>(true, includeInactive, true); return a.Length > 0 ? a[0] : default; }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(true, includeInactive, false);
		public T GetComponentInParent<T>()
		{
			for (var t = xform; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy)
				{
					var c = t.gameObject.GetComponent(typeof(T));
					if (c != null) return (T)(object)c;
				}
			return default;
		}

		T[] Collect<T>(bool children, bool includeInactive, bool first)
		{
			var list = new List<Component>();
			CollectInto(list, typeof(T), children, includeInactive, first);
			return list.ConvertAll(c => (T)(object)c).ToArray();
		}
		void CollectInto(List<Component> list, Type type, bool children, bool includeInactive, bool first)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (var c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) { list.Add(c); if (first) return; }
			if (children)
				foreach (var child in xform.children)
				{
					child.gameObject.CollectInto(list, type, true, includeInactive, first);
					if (first && list.Count > 0) return;
				}
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name.StartsWith("/");
			var parts = name.Trim('/').Split('/');
			foreach (var go in EngineLoop.SceneObjects())
			{
				if (go.name != parts[parts.Length - 1] || !go.activeInHierarchy || !go.InScene) continue;
				var t = go.xform;
				int i = parts.Length - 2;
				for (; i >= 0; i--)
				{
					t = t.parent;
					if (t == null || t.name != parts[i]) break;
				}
				if (i < 0 && (!rooted || t.parent == null)) return go;
			}
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag) { var a = FindGameObjectsWithTag(tag); return a.Length > 0 ? a[0] : null; }
		/// <summary>
		/// A tag that is not defined simply matches nothing here, while Unity throws for a tag that
		/// is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var list = new List<GameObject>();
			foreach (var go in EngineLoop.SceneObjects())
				if (go.tag == tag && go.activeInHierarchy && go.InScene) list.Add(go);
			return list.ToArray();
		}
	}
}
