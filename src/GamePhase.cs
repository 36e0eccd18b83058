/// <summary>
/// The phases of the game's state machine that GameLoop.phase moves through.
/// </summary>
public enum GamePhase
{
	Menu,
	Tutorial,
	Play,
	Results,
	Upsell,
	Store,
	Costumes
}
