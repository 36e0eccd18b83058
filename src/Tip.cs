/// <summary>
/// Holds a tip's display text; derived classes may change it through the protected setter.
/// </summary>
public class Tip
{
	public Tip(string bodyText)
	{
	    BodyText = bodyText;
	}

	public string BodyText { get; protected set; }
}
