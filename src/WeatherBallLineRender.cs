using UnityEngine;

/// <summary>
/// Draws a weather balloon's string as one line through the chain links that ChainLength lays out:
/// chain holds the links from the free end up to the first link, which hangs from the balloon.
/// ChainLength calls Start and Update by hand so the line is also right in the editor.
/// </summary>
[ExecuteInEditMode]
public class WeatherBallLineRender : MonoBehaviour {

	public LineRenderer lr;
	public Transform[] chain = new Transform[0];

	Vector3[] points = new Vector3[0];

	public void Start () {
		if (lr == null) {
			lr = GetComponent<LineRenderer>();
		}
		if (lr != null) {
			lr.useWorldSpace = true;
		}
	}

	public void Update () {
		if (lr == null || chain == null) {
			return;
		}
		// Links that are gone (a broken or rebuilt chain) are left out of the line.
		int count = 0;
		for (int i = 0; i < chain.Length; i++) {
			if (chain[i] != null) {
				count++;
			}
		}
		if (points.Length != count) {
			points = new Vector3[count];
		}
		int n = 0;
		for (int i = 0; i < chain.Length; i++) {
			if (chain[i] != null) {
				points[n++] = chain[i].position;
			}
		}
		lr.positionCount = count;
		lr.SetPositions(points);
	}
}
