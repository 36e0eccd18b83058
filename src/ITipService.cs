/// <summary>
/// Gives the next tip to show, or null when it has none.
/// </summary>
public interface ITipService
{
	Tip GetTip();
}
