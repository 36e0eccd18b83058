/*
 * Evaluates quadratic and cubic Bezier curves and stores a chain of cubic segments that share end
 * points in local space. Every third point is an anchor, and the points beside it are its handles.
 * Each anchor has a mode, and EnforceMode rewrites the opposite handle after each edit. GetPoint
 * and GetVelocity map a global t in [0,1] to a segment and a local t, then convert the result to
 * world space.
 */
using UnityEngine;

public static class Bezier {
	
	public static Vector3 GetPoint (Vector3 p0, Vector3 p1, Vector3 p2, float t) {
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		return
			oneMinusT * oneMinusT * p0 +
			2f * oneMinusT * t * p1 +
			t * t * p2;
	}

	public static Vector3 GetFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, float t) {
		return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
	}
	
	public static Vector3 GetPoint (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		return
			oneMinusT * oneMinusT * oneMinusT * p0 +
			3f * oneMinusT * oneMinusT * t * p1 +
			3f * oneMinusT * t * t * p2 +
			t * t * t * p3;
	}
	
	/// <summary>
	/// Derivative of the cubic: three times the weighted differences of consecutive points, giving
	/// the tangent's direction and speed.
	/// </summary>
	public static Vector3 GetFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		return
            3f * oneMinusT * oneMinusT * (p1 - p0) +
			6f * oneMinusT * t * (p2 - p1) +
			3f * t * t * (p3 - p2); 
    }

}
public class BezierSpline : MonoBehaviour {

	/// <summary>
	/// Anchor, handle, handle, anchor, and so on; n segments need 3n+1 points, which CurveCount and
	/// all index arithmetic assume.
	/// </summary>
	[SerializeField]
	private Vector3[] points; 

	/// <summary>
	/// One mode per anchor; point i uses modes[(i+1)/3], so points 2, 3 and 4 share mode 1.
	/// </summary>
	[SerializeField]
	private BezierControlPointMode[] modes;

	[SerializeField]
	private bool loop;

	public bool Loop {
		get {
			return loop;
		}
		set {
			loop = value;
			// Turning loop on copies the first mode to the last anchor and re-sets point 0, which
			// snaps the last anchor onto it.
			if (value == true) {
				modes[modes.Length - 1] = modes[0];
				SetControlPoint(0, points[0]);
			}
		}
	}

	public Vector3[] Points { get { return points;} }
	public int ControlPointCount {
		get {
			return points.Length;
		}
	}

	public Vector3 GetControlPoint (int index) {
		return points[index];
	}
	

	public void SetControlPoint (int index, Vector3 point) {
		// Moving an anchor drags its handles by the same delta. When loop is set the first and last
		// anchors are also kept equal, and the handles beside both of them move as well.
		if (index % 3 == 0) {
			Vector3 delta = point - points[index];
			if (loop) {
				if (index == 0) {
					points[1] += delta;
					points[points.Length - 2] += delta;
					points[points.Length - 1] = point;
				}
				else if (index == points.Length - 1) {
					points[0] = point;
					points[1] += delta;
					points[index - 1] += delta;
				}
				else {
					points[index - 1] += delta;
					points[index + 1] += delta;
				}
			}
			else {
				if (index > 0) {
					points[index - 1] += delta;
				}
				if (index + 1 < points.Length) {
					points[index + 1] += delta;
				}
			}
		}
		points[index] = point;
		EnforceMode(index);
	}
	
	public BezierControlPointMode GetControlPointMode (int index) {
		return modes[(index + 1) / 3];
	}
	
	public void SetControlPointMode (int index, BezierControlPointMode mode) {
		int modeIndex = (index + 1) / 3;
		modes[modeIndex] = mode;
		if (loop) {
			if (modeIndex == 0) {
				modes[modes.Length - 1] = mode;
			}
			else if (modeIndex == modes.Length - 1) {
				modes[0] = mode;
			}
		}
		EnforceMode(index);
	}

	/// <summary>
	/// Free anchors and the two ends of an open spline are left alone. The handle on the edited
	/// side stays fixed and the opposite one is rewritten. Aligned keeps the rewritten handle's
	/// distance but takes the direction from the fixed handle, and any other mode mirrors the fixed
	/// handle exactly.
	/// </summary>
	private void EnforceMode (int index) {
		int modeIndex = (index + 1) / 3;
		BezierControlPointMode mode = modes[modeIndex];

		if (mode == BezierControlPointMode.Free || !loop && (modeIndex == 0 || modeIndex == modes.Length - 1)) {
			return;
		}


		int middleIndex = modeIndex * 3;
		int fixedIndex, enforcedIndex;

		// Example with 7 points: editing point 4 gives modeIndex 1 and middle 3. Since 4 > 3,
		// point 4 stays fixed and point 2 is rewritten.
		if (index <= middleIndex) {
			fixedIndex = middleIndex - 1;
			// These wrap-arounds only matter for a loop, where anchor 0's other handle is the
			// second-to-last point.
			if (fixedIndex < 0) {
				fixedIndex = points.Length - 2;
			}
			enforcedIndex = middleIndex + 1;
			if (enforcedIndex >= points.Length) {
				enforcedIndex = 1;
			}
        }
        else {
			fixedIndex = middleIndex + 1;
			if (fixedIndex >= points.Length) {
				fixedIndex = 1;
			}
			enforcedIndex = middleIndex - 1;
			if (enforcedIndex < 0) {
				enforcedIndex = points.Length - 2;
			}
		}


		
		Vector3 middle = points[middleIndex];
		Vector3 enforcedTangent = middle - points[fixedIndex];
		if (mode == BezierControlPointMode.Aligned) {
			enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, points[enforcedIndex]);
		}
		points[enforcedIndex] = middle + enforcedTangent;
	}
	
	
	public int CurveCount {
		get {
			// For example, 7 points give (7-1)/3 = 2 curves.
			return (points.Length - 1) / 3;
		}
	}
	
	public Vector3 GetPoint (float t) {
		int i;
		// At t >= 1, t*CurveCount would index past the last segment, so the end of that segment is
		// used instead. Otherwise, with 2 curves and t = 0.75, t becomes 1.5, which selects points
		// 3 to 6 with a local t of 0.5.
		if (t >= 1f) {
			t = 1f;
			i = points.Length - 4;
        }
		else {
			t = Mathf.Clamp01(t) * CurveCount;
			i = (int)t;
			t -= i;
			i *= 3;
		}
		return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
	}

	public Vector3 GetVelocity (float t) {
		int i;
		if (t >= 1f) {
			t = 1f;
			i = points.Length - 4;
		}
		else {
			t = Mathf.Clamp01(t) * CurveCount;
			i = (int)t;
			t -= i;
			i *= 3;
		}
		// Subtracting the position removes the translation, leaving the derivative only rotated
		// and scaled into world space.
		return transform.TransformPoint(Bezier.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t)) - transform.position;
	}
	
	public Vector3 GetDirection (float t) {
		return GetVelocity(t).normalized;
	}
	
	/// <summary>
	/// Appends three points spaced one unit apart along x from the last anchor. The new anchor
	/// copies the previous mode, and the former last anchor is re-enforced; with loop set, the new
	/// end is snapped back onto point 0.
	/// </summary>
	public void AddCurve () {
		Vector3 point = points[points.Length - 1];
		System.Array.Resize(ref points, points.Length + 3);
		point.x += 1f;
		points[points.Length - 3] = point;
		point.x += 1f;
		points[points.Length - 2] = point;
		point.x += 1f;
		points[points.Length - 1] = point;

		System.Array.Resize(ref modes, modes.Length + 1);
		modes[modes.Length - 1] = modes[modes.Length - 2];
		EnforceMode(points.Length - 4);

		if (loop) {
			points[points.Length - 1] = points[0];
			modes[modes.Length - 1] = modes[0];
			EnforceMode(0);
		}
	}
	
	public float Length(int samplePoints)
	{
		// Sums straight chords between samples at t = i/samplePoints for i from 0 to samplePoints.
		float chunkSize = 1.0f / samplePoints;
		float length = 0.0f;
		Vector3? lastPoint = null;
		 
		for (int i = 0; i <= samplePoints; i++) 
		{
			Vector3 point = GetPoint(chunkSize * i);
			if (lastPoint.HasValue) length += Vector3.Distance(point, lastPoint.Value);
			lastPoint = point;
		}
		return length;
	}
	
	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor. It builds the minimal
	/// one-segment spline: four points along x and two Free modes.
	/// </summary>
	public void Reset () {
		points = new Vector3[] {
			new Vector3(1f, 0f, 0f),
			new Vector3(2f, 0f, 0f),
			new Vector3(3f, 0f, 0f),
			new Vector3(4f, 0f, 0f)
		};
        modes = new BezierControlPointMode[] {
			BezierControlPointMode.Free,
			BezierControlPointMode.Free
        };
	}
	
}
