using System.Collections.Generic;

/// <summary>
/// The costumes the player owns and those still to unlock.
/// </summary>
public interface IInventory
{
	List<Costume> OwnedCostumes { get; }
	List<Costume> UnownedCostumes { get; }
}
