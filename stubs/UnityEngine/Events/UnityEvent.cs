// Stand-in for Unity's UnityEngine.Events: a callback delegate and an event that keeps its listeners
// and calls them in order when invoked.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveAllListeners() { listeners.Clear(); }

		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray()) call();
		}
	}
}
