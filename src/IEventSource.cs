/// <summary>
/// An object whose events feed the achievements.
/// </summary>
public interface IEventSource
{
}
