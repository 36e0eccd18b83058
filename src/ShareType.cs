/// <summary>
/// Where a share went.
/// </summary>
public enum ShareType
{
	None,
	Other
}
