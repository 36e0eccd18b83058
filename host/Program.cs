using System;
using UnityEngine;

/// <summary>
/// The start: does the Unity player's part. Points the data folder at a folder (first argument or a default),
/// creates the game's root objects as the scene carries them, and runs the loop for a number of frames
/// (second argument), printing the console.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		EngineLoop.PersistentDataPath = args.Length > 0 ? args[0] : System.IO.Path.Combine(Environment.CurrentDirectory, "data");
		System.IO.Directory.CreateDirectory(EngineLoop.PersistentDataPath);
		int frames = args.Length > 1 ? int.Parse(args[1]) : 600;
		const float frameTime = 1f / 30f;

		Scene.Build();
		Console.WriteLine("Running {0} frames in {1}", frames, EngineLoop.PersistentDataPath);
		EngineLoop.Run(frames, frameTime);
		Console.WriteLine("Done after {0} frames, {1:0.0} s of game time", Time.frameCount, Time.time);
		return 0;
	}
}
