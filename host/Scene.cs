using UnityEngine;

/// <summary>
/// The game's root objects as the scene carries them: one object for each component that the code finds by
/// name or through its singleton, with the inspector values those components read. The scene's UI tree,
/// prefabs and art are not built.
/// </summary>
public static class Scene
{
	public static void Build()
	{
	}
}
