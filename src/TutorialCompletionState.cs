/// <summary>
/// Bits set as each leg of the movement tutorial is done.
/// </summary>
public enum TutorialCompletionState
{
	LeftCompleted = 1,
	RightCompleted = 2
}
