using System;
using RSG;

namespace EvmeLor.Upsell
{
	/// <summary>
	/// Opens the native share sheet with the selfie and resolves once something was shared; a
	/// share that did not go through rejects with ModalException.
	/// </summary>
	public class ShareUpsellOffer : IUpsellOffer
	{
		public IPromise Process()
		{
			var promise = new Promise();
			Action<bool, ShareType> onShareComplete = null;
			onShareComplete = (shared, shareType) =>
			{
				NativeShare.NativeShareComplete -= onShareComplete;
				if (shared)
				{
					promise.Resolve();
				}
				else
				{
					promise.Reject(new ModalException());
				}
			};

			NativeShare.NativeShareComplete += onShareComplete;
			NativeShare.Share(GameLoop.phase, new ShareImageChooser(StatsManager.instance.LastShareType, GameLoop.phase).ImagePath);
			return promise;
		}
	}
}
