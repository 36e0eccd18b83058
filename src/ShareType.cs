/// <summary>
/// Where a share went.
/// </summary>
public enum ShareType
{
	None,
	Facebook,
	Twitter,
	Instagram,
	Other
}
