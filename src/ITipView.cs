/// <summary>
/// A view that shows a tip and animates in and out.
/// </summary>
public interface ITipView
{
	void SetTipTitle(Tip tip);
	void SetTipText(Tip tip);
	void TransitionIn();
	void TransitionOut();
}
