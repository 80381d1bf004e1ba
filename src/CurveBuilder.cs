using UnityEngine;

/// <summary>
/// Draws the open BezierCurve on this object (a wire, a rail, a vine) as a line: the line
/// renderer's points are laid along the curve, evenly by length.
/// </summary>
[ExecuteInEditMode]
public class CurveBuilder : MonoBehaviour {

	public BezierCurve curve;
	public LineRenderer lr;
	/// <summary>
	/// Line points per curve segment.
	/// </summary>
	public int resolution = 10;

	public void Rebuild() {
		if(curve == null) {
			curve = GetComponent<BezierCurve>();
		}
		if(lr == null) {
			lr = GetComponent<LineRenderer>();
		}
		if(curve == null || lr == null) {
			return;
		}
		BezierPoint[] anchors = curve.GetAnchorPoints();
		if(anchors.Length < 2) {
			lr.positionCount = 0;
			return;
		}
		int segments = curve.close ? anchors.Length : anchors.Length - 1;
		int n = segments * Mathf.Max(1, resolution);
		Vector3[] points = new Vector3[n + 1];
		for(int i = 0; i <= n; i++) {
			points[i] = curve.GetPointAt((float)i / n);
		}
		lr.useWorldSpace = true;
		lr.loop = false;
		lr.positionCount = points.Length;
		lr.SetPositions(points);
	}
}
