// Stand-in for Unity's Object base class, Instantiate/Destroy and the serialization attributes SerializeField and HideInInspector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		readonly int instanceId = ++nextId;
		string objName = "";
		internal bool destroyed;

		public virtual string name { get => objName; set => objName = value; }
		public override string ToString() => $"{name} ({GetType().Name})";
		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
		public override int GetHashCode() => instanceId;

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		public static void Destroy(Object obj, float t = 0f)
		{
			if (!IsNull(obj)) EngineLoop.QueueDestroy(obj, Time.time + Mathf.Max(0f, t));
		}
		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			if (obj is GameObject go) EngineLoop.DestroyGameObject(go);
			else if (obj is Component c) EngineLoop.DestroyComponent(c);
			else obj.destroyed = true;
		}

		// ---- Instantiate ----
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, position, rotation);
		public static Object Instantiate(Object original) => Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);

		static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			if (IsNull(original)) throw new ArgumentException("Instantiate: the original is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				var m = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = copy };
				CopyFields(original, copy, m);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone;
			EngineLoop.suspend++;
			try
			{
				clone = CloneTree(srcGo, map);
				foreach (var pair in map)
					if (pair.Key is Component c) CopyFields(c, pair.Value, map);
				foreach (var pair in map)
					if (pair.Key is Component c) ((Component)pair.Value).OnInstantiated(c);
				clone.name = srcGo.name + "(Clone)";
				Transform t = clone.transform, st = srcGo.transform;
				t.position = pos ?? st.position;
				t.rotation = rot ?? st.rotation;
			}
			finally { EngineLoop.suspend--; }
			EngineLoop.Refresh(clone);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
			go.activeFlag = src.activeFlag;
			map[src] = go;
			foreach (var c in src.components.ToArray())
			{
				if (c.destroyed) continue;
				if (c is Transform st)
				{
					if (st.GetType() != typeof(Transform)) go.AddComponent(st.GetType());
					map[st] = go.transform;
					go.transform.localPosition = st.localPosition;
					go.transform.localRotation = st.localRotation;
					go.transform.localScale = st.localScale;
				}
				else
				{
					var nc = go.AddComponent(c.GetType());
					if (c is Behaviour b) ((Behaviour)nc).enabledFlag = b.enabledFlag;
					map[c] = nc;
				}
			}
			foreach (Transform child in src.transform)
				CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
			return go;
		}

		static readonly HashSet<Type> coreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject) };
		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		static List<FieldInfo> CopiedFields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var list)) return list;
			list = new List<FieldInfo>();
			for (var t = type; t != null && !coreTypes.Contains(t); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (engine || (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute))) || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
			}
			return fieldCache[type] = list;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (var f in CopiedFields(src.GetType()))
				f.SetValue(dst, Remap(f.GetValue(src), map));
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case Object o: return map.TryGetValue(o, out var n) ? n : o;
				case Array arr:
					var a = (Array)arr.Clone();
					if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
						for (int i = 0; i < a.Length; i++)
							if (a.GetValue(i) is Object e) a.SetValue(Remap(e, map), i);
					return a;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var nl = (IList)Activator.CreateInstance(v.GetType());
					foreach (var e in l) nl.Add(e is Object eo ? Remap(eo, map) : e);
					return nl;
				// Any other reference, such as an instance of a plain serializable class or a
				// Dictionary, is shared between original and clone here. Unity's Instantiate gives
				// the clone its own copy of serializable class instances and does not copy
				// dictionaries at all.
				default: return v;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
}
