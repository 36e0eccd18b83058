using System;
using RSG;

namespace EvmeLor.Upsell
{
	/// <summary>
	/// Plays a rewarded video and resolves when it closes. Without a connection it rejects with
	/// NoInternetException, and with NoVideoAvailableException when no video can be shown.
	/// </summary>
	public class VideoUpsellOffer : IUpsellOffer
	{
		public IPromise Process()
		{
			var promise = new Promise();
			AdManager.instance.ShowRewardVideo(promise.Resolve, reason =>
			{
				promise.Reject(reason == Constants.PhraseContainer.NoInternet ? (Exception)new NoInternetException() : new NoVideoAvailableException());
			});
			return promise;
		}
	}
}
