using System;
using UnityEngine;

namespace EvmeLor
{
	/// <summary>
	/// Watches the costume countdown under the fast-forward button and raises FastForwardUnavailable
	/// once while shown when the countdown can no longer be skipped (skipped already, or less than an
	/// hour left). FastForwardButton does the click.
	/// </summary>
	public class FastForwardController : MonoBehaviour
	{
		public event Action FastForwardUnavailable;

		private CostumeTimer _costumeTimer;
		private bool _hasReported;

		void Start()
		{
			_costumeTimer = new CostumeTimer();
		}

		void OnEnable()
		{
			_hasReported = false;
		}

		void Update()
		{
			if (_hasReported || _costumeTimer.CanFastForward)
			{
				return;
			}

			_hasReported = true;
			if (FastForwardUnavailable != null)
			{
				FastForwardUnavailable();
			}
		}
	}
}
