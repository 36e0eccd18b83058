// Stand-in for Unity's touch input: there is no screen; the host or a test sets the current touches
// with Input.SetTouches, and they stay until set again.
namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static Touch[] current = new Touch[0];

		public static Touch[] touches { get { return (Touch[])current.Clone(); } }
		public static int touchCount { get { return current.Length; } }

		/// Not Unity API: sets the touches of the frames to come (none clears them).
		public static void SetTouches(params Touch[] touches)
		{
			current = touches ?? new Touch[0];
		}
	}
}
