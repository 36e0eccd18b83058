/// <summary>
/// How the handles on either side of a spline anchor are kept: free, aligned, or mirrored.
/// </summary>
public enum BezierControlPointMode
{
	Free,
	Aligned,
	Mirrored
}
