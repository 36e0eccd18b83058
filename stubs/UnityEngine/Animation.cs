// Stand-in for Unity's Animator: no clips are sampled; it keeps the current state, whose normalized
// time grows with the loop's time (one second a loop unless SetStateLength says otherwise), and the
// parameters that were set.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorUpdateMode { Normal, UnscaledTime = 2 }

	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		internal string name;
		public float normalizedTime { get; internal set; }
		public int shortNameHash { get; internal set; }

		public bool IsName(string name)
		{
			return this.name != null && (name == this.name || name == "Base Layer." + this.name);
		}
	}

	public class Animator : Behaviour
	{
		static readonly Dictionary<int, string> names = new Dictionary<int, string>();

		Dictionary<string, bool> bools = new Dictionary<string, bool>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, float> lengths = new Dictionary<string, float>();
		string state;
		float stateTime, stamp;
		bool stopped;
		float _speed = 1f;
		AnimatorUpdateMode _updateMode;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public float speed
		{
			get { return _speed; }
			set { Fold(); _speed = value; }
		}

		public AnimatorUpdateMode updateMode
		{
			get { return _updateMode; }
			set { Fold(); _updateMode = value; stamp = Now(); }
		}

		// An instantiated copy starts with no state and no parameters set, keeping the state lengths.
		protected internal override void OnInstantiated(Component original)
		{
			bools = new Dictionary<string, bool>();
			floats = new Dictionary<string, float>();
			lengths = new Dictionary<string, float>(lengths);
			state = null;
		}

		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name) h = (h ^ c) * 16777619;
			names[(int)h] = name;
			return (int)h;
		}

		/// Not Unity API: the length in seconds of one loop of a state (default 1).
		public void SetStateLength(string stateName, float seconds)
		{
			lengths[stateName] = seconds;
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Fold();
			if (normalizedTime == float.NegativeInfinity && state == stateName && !stopped) return;
			state = stateName;
			stateTime = normalizedTime == float.NegativeInfinity ? 0f : normalizedTime * Length();
			stopped = false;
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			string name;
			Play(names.TryGetValue(stateNameHash, out name) ? name : stateNameHash.ToString(), layer, normalizedTime);
		}

		/// Every state name is taken to exist: there is no controller asset to ask.
		public bool HasState(int layerIndex, int stateID)
		{
			return true;
		}

		public void Stop()
		{
			Fold();
			stopped = true;
		}

		public void StopPlayback() { }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Fold();
			return new AnimatorStateInfo { name = state, normalizedTime = state == null ? 0f : stateTime / Length(), shortNameHash = state == null ? 0 : StringToHash(state) };
		}

		/// No transitions are simulated, so there is never a next state.
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}

		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }
		public void SetTrigger(string name) { bools[name] = true; }
		public void ResetTrigger(string name) { bools[name] = false; }
		public void SetFloat(string name, float value) { floats[name] = value; }

		float Length()
		{
			float l;
			return state != null && lengths.TryGetValue(state, out l) && l > 0f ? l : 1f;
		}

		float Now()
		{
			return _updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;
		}

		// Adds the time passed since the last fold to the state's time.
		void Fold()
		{
			float now = Now();
			if (!stopped) stateTime += (now - stamp) * _speed;
			stamp = now;
		}
	}
}
