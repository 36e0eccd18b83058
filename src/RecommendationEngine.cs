using System.Collections.Generic;

/// <summary>
/// Deals the upsell offers for one showing of the upsell screen. Each Next() gives one offer as
/// {(int)Recommendation, tier}; one engine never deals the same kind twice.
/// </summary>
public class RecommendationEngine
{
	private List<Recommendation> _offers = new List<Recommendation> {
		Recommendation.Peach,
		Recommendation.Video,
		Recommendation.Share,
		Recommendation.Candy,
		Recommendation.Umbrella
	};

	public int[] Next()
	{
		Recommendation offer = _offers[UnityEngine.Random.Range(0, _offers.Count)];
		_offers.Remove(offer);

		// Candy and umbrellas come in three pack sizes, store types 200-202 and 300-302; the other
		// offers have a single tier 0.
		int tier = (offer == Recommendation.Candy || offer == Recommendation.Umbrella) ? UnityEngine.Random.Range(0, 3) : 0;

		return new int[] { (int)offer, tier };
	}
}
