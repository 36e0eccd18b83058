/// <summary>
/// The falling hazards; names match the hazard objects, and values index the drop odds.
/// </summary>
public enum PropType
{
	Anvil,
	Cow,
	Lightning,
	RockMonster
}
