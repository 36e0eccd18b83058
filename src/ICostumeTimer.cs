/// <summary>
/// Whether a free costume is due and any is left to give.
/// </summary>
public interface ICostumeTimer
{
	bool IsCostumeReady { get; }
	bool HasCostumeAvailable { get; }
}
