using System;

namespace EvmeLor.Upsell
{
	/// <summary>
	/// Gives the handler of the offer an upsell board shows. Candy and Umbrella come with the store
	/// good to buy, the other kinds with none.
	/// </summary>
	public static class UpsellOfferFactory
	{
		public static IUpsellOffer Create(Recommendation offer, Good good)
		{
			switch (offer)
			{
				case Recommendation.Peach:
					return new PeachUpsellOffer();
				case Recommendation.Candy:
				case Recommendation.Umbrella:
					return good.IsVirtualPurchase ? (IUpsellOffer)new VirtualGoodUpsellOffer(good) : new IAPUpsellOffer(good);
				case Recommendation.Video:
					return new VideoUpsellOffer();
				case Recommendation.Share:
					return new ShareUpsellOffer();
			}
			throw new ArgumentOutOfRangeException("offer", offer, "No upsell board offers this.");
		}
	}
}
