/// <summary>
/// Kinds of upsell offer and of prize.
/// </summary>
public enum Recommendation
{
	Peach,
	Share,
	Candy,
	Umbrella,
	Monies = 4,
	Video,
	Costume = 6
}
