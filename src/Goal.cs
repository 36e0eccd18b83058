/// <summary>
/// Personal goal shown in the tip cloud once the score passes the hint threshold.
/// </summary>
public class Goal : Tip
{
	public Goal(string bodyText)
		: base(bodyText)
	{
	}
}
