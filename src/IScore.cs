/// <summary>
/// The score of the current round.
/// </summary>
public interface IScore
{
	double Score { get; }
}
