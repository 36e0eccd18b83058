/*
 * Upsell offer with nothing to do: its promise is already resolved.
 */
using RSG;
using UnityEngine;

namespace EvmeLor.Upsell
{
	public class PeachUpsellOffer : IUpsellOffer
	{
		public PeachUpsellOffer ()
		{
		}

		public IPromise Process()
		{
			return Promise.Resolved ();
		}
	}
}
