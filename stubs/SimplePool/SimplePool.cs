// Stand-in for the SimplePool script: reuses deactivated copies of a prefab instead of making new ones.
using System.Collections.Generic;
using UnityEngine;

public static class SimplePool
{
	// Idle copies per prefab, and the prefab each pooled copy was made from.
	static readonly Dictionary<GameObject, List<GameObject>> Idle = new Dictionary<GameObject, List<GameObject>>(ReferenceEqualityComparer.Instance);
	static readonly Dictionary<GameObject, GameObject> PrefabOf = new Dictionary<GameObject, GameObject>(ReferenceEqualityComparer.Instance);

	public static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot)
	{
		Forget();
		List<GameObject> idle;
		if (!Idle.TryGetValue(prefab, out idle))
			Idle[prefab] = idle = new List<GameObject>();
		GameObject copy;
		if (idle.Count > 0)
		{
			copy = idle[idle.Count - 1];
			idle.RemoveAt(idle.Count - 1);
			copy.transform.position = pos;
			copy.transform.rotation = rot;
		}
		else
		{
			copy = Object.Instantiate(prefab, pos, rot);
			PrefabOf[copy] = prefab;
		}
		copy.SetActive(true);
		return copy;
	}

	public static void Despawn(GameObject obj)
	{
		GameObject prefab;
		if (PrefabOf.TryGetValue(obj, out prefab) && prefab != null)
		{
			obj.SetActive(false);
			if (!Idle[prefab].Contains(obj))
				Idle[prefab].Add(obj);
		}
		else
		{
			Object.Destroy(obj);
		}
	}

	// Drops destroyed copies and prefabs (a destroyed object compares equal to null).
	static void Forget()
	{
		foreach (var copy in new List<GameObject>(PrefabOf.Keys))
			if (copy == null || PrefabOf[copy] == null)
				PrefabOf.Remove(copy);
		foreach (var prefab in new List<GameObject>(Idle.Keys))
			if (prefab == null)
				Idle.Remove(prefab);
			else
				Idle[prefab].RemoveAll(copy => copy == null);
	}
}
