// Stand-in for Unity's Component, Behaviour, MonoBehaviour and Transform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Components reach component lookups and their transform through their GameObject. Behaviour's
	/// enabled setter and MonoBehaviour's coroutine and Invoke calls pass to EngineLoop. Transform
	/// keeps a local position, rotation and scale with a parent and a child list, and derives world
	/// values by walking up through the parents.
	/// </summary>
	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get => go; internal set => go = value; }
		public Transform transform => go?.transform;
		public override string name { get => go?.name; set { if (go != null) go.name = value; } }

		/// <summary>Called on a copy made by Instantiate after its fields were copied from <paramref name="original"/>.</summary>
		protected internal virtual void OnInstantiated(Component original) { }

		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true, awoken, live, started;
		public bool enabled
		{
			get => enabledFlag;
			set { if (enabledFlag == value) return; enabledFlag = value; EngineLoop.RefreshBehaviour(this); }
		}
		public bool isActiveAndEnabled => enabledFlag && go != null && go.Running;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
		public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(this, c => c.routine == routine);
		public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, c => true);

		public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time);
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentT;
		Vector3 localPos, localScl = Vector3.one;
		Quaternion localRot = Quaternion.identity;

		internal void CopyPlacement(Transform old)
		{
			localPos = old.localPos; localRot = old.localRot; localScl = old.localScl;
			parentT = old.parentT;
			if (parentT != null) parentT.children[parentT.children.IndexOf(old)] = this;
			children.AddRange(old.children);
			foreach (var c in children) c.parentT = this;
			old.children.Clear();
		}

		public Transform parent { get => parentT; set => SetParent(value, true); }
		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			if (p == parentT) return;
			for (var t = p; t != null; t = t.parentT) if (t == this) { Debug.LogError("SetParent: a transform cannot go under itself."); return; }
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				var ps = p == null ? Vector3.one : p.lossyScale;
				localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			EngineLoop.Refresh(go);
		}
		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		public Vector3 localPosition { get => localPos; set => localPos = value; }
		public Quaternion localRotation { get => localRot; set => localRot = value; }
		public Vector3 localScale { get => localScl; set => localScl = value; }
		public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }
		public Vector3 position
		{
			get => parentT == null ? localPos : parentT.TransformPoint(localPos);
			set => localPos = parentT == null ? value : parentT.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parentT == null ? localRot : parentT.rotation * localRot;
			set => localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}
		public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);

		public Vector3 TransformPoint(Vector3 p)
		{
			var local = localPos + localRot * Vector3.Scale(localScl, p);
			return parentT == null ? local : parentT.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentT != null) p = parentT.InverseTransformPoint(p);
			var v = Quaternion.Inverse(localRot) * (p - localPos);
			return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }

		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
			{
				Transform next = null;
				foreach (var c in t.children) if (c.name == part) { next = c; break; }
				if ((t = next) == null) return null;
			}
			return t;
		}
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}
}
