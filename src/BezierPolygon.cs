using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the BezierCurve on this object into the outline of its PolygonCollider2D, which
/// ColliderToMesh then meshes. Destructible terrain is cut here too: DestroyAndRebuild removes a
/// blast's shape from every outline on this object. A cut that splits an outline in two puts the
/// extra pieces in extra PolygonCollider2Ds on this object, which ColliderToMesh meshes with the
/// rest; Rebuild puts the whole outline back and empties those pieces.
/// </summary>
[ExecuteInEditMode]
public class BezierPolygon : MonoBehaviour {

	/// <summary>
	/// Straight lines between the anchor points instead of the curve.
	/// </summary>
	public bool noCurvature;
	/// <summary>
	/// Builds the outline from the last point to the first; mirroring a shape flips this so the
	/// winding stays the same.
	/// </summary>
	public bool reverseBuildDirection;
	/// <summary>
	/// Outline points per curve segment.
	/// </summary>
	public int resolution = 8;
	/// <summary>
	/// Points of the circle cut when a blast hands over no shape of its own.
	/// </summary>
	public int circleResolution = 24;

	List<PolygonCollider2D> pieces = new List<PolygonCollider2D>();
	HashSet<int> cuts = new HashSet<int>();

	public void Rebuild() {
		PolygonCollider2D col = GetComponent<PolygonCollider2D>();
		BezierCurve curve = GetComponent<BezierCurve>();
		if(curve == null) {
			curve = GetComponentInChildren<BezierCurve>();
		}
		if(col == null || curve == null) {
			return;
		}
		BezierPoint[] anchors = curve.GetAnchorPoints();
		if(anchors.Length < 2) {
			return;
		}

		List<Vector2> points = new List<Vector2>();
		if(noCurvature) {
			for(int i = 0; i < anchors.Length; i++) {
				points.Add(ToLocal(col, anchors[i].transform.position));
			}
		} else {
			// A closed curve ends where it starts, so its last point is left out.
			int segments = curve.close ? anchors.Length : anchors.Length - 1;
			int n = Mathf.Max(1, segments * Mathf.Max(1, resolution));
			int count = curve.close ? n : n + 1;
			for(int i = 0; i < count; i++) {
				points.Add(ToLocal(col, curve.GetPointAt((float)i / n)));
			}
		}
		if(reverseBuildDirection) {
			points.Reverse();
		}
		col.points = points.ToArray();

		// The whole shape is back, so pieces left by earlier cuts go.
		for(int i = 0; i < pieces.Count; i++) {
			if(pieces[i] != null) {
				pieces[i].points = new Vector2[0];
			}
		}
		cuts.Clear();
	}

	/// <summary>
	/// Cuts the blast's shape (circlePoints around pos; a circle of radius when it has fewer than
	/// three points) out of every outline on this object. One blast cuts once, however many of its
	/// hits reach this object (instanceID tells them apart).
	/// </summary>
	public void DestroyAndRebuild(Vector3 pos, float radius, Vector2[] circlePoints, int instanceID) {
		if(cuts.Contains(instanceID)) {
			return;
		}
		cuts.Add(instanceID);

		Vector2[] cutter;
		if(circlePoints != null && circlePoints.Length >= 3) {
			cutter = new Vector2[circlePoints.Length];
			for(int i = 0; i < cutter.Length; i++) {
				cutter[i] = (Vector2)pos + circlePoints[i];
			}
		} else {
			if(radius <= 0) {
				return;
			}
			int n = Mathf.Max(3, circleResolution);
			cutter = new Vector2[n];
			for(int i = 0; i < n; i++) {
				float a = i * Mathf.PI * 2 / n;
				cutter[i] = (Vector2)pos + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius;
			}
		}

		PolygonCollider2D[] cols = GetComponents<PolygonCollider2D>();
		for(int c = 0; c < cols.Length; c++) {
			PolygonCollider2D col = cols[c];
			if(col.points == null || col.points.Length < 3) {
				continue;
			}
			Vector2[] localCutter = new Vector2[cutter.Length];
			for(int i = 0; i < cutter.Length; i++) {
				localCutter[i] = ToLocal(col, cutter[i]);
			}
			List<Vector2[]> rings = CutPolygon(col.points, localCutter);
			col.points = rings.Count > 0 ? rings[0] : new Vector2[0];
			for(int r = 1; r < rings.Count; r++) {
				PolygonCollider2D piece = FreePiece(col);
				piece.points = rings[r];
			}
		}
	}

	/// <summary>
	/// An emptied piece collider, or a new one shaped like col.
	/// </summary>
	PolygonCollider2D FreePiece(PolygonCollider2D like) {
		for(int i = 0; i < pieces.Count; i++) {
			if(pieces[i] != null && pieces[i] != like && (pieces[i].points == null || pieces[i].points.Length == 0)) {
				pieces[i].offset = like.offset;
				return pieces[i];
			}
		}
		PolygonCollider2D piece = gameObject.AddComponent<PolygonCollider2D>();
		piece.offset = like.offset;
		piece.isTrigger = like.isTrigger;
		piece.sharedMaterial = like.sharedMaterial;
		pieces.Add(piece);
		return piece;
	}

	static Vector2 ToLocal(PolygonCollider2D col, Vector3 world) {
		return (Vector2)col.transform.InverseTransformPoint(world) - col.offset;
	}

	const int VERTEX = 0;
	const int ENTRY = 1;
	const int EXIT = 2;

	struct Node {
		public Vector2 point;
		public int kind;
		// Where an entry or exit lies on the cutter: edge index plus the fraction along that edge.
		public float along;
	}

	/// <summary>
	/// The outline minus a convex cutter, as the outlines that are left (none when the cutter
	/// covers it all). The outlines keep the winding of the input. A cutter lying wholly inside
	/// leaves one outline with a hole, joined to the rim by a slit of no width.
	/// </summary>
	public static List<Vector2[]> CutPolygon(Vector2[] outline, Vector2[] cutter) {
		List<Vector2[]> result = new List<Vector2[]>();
		if(outline == null || outline.Length < 3 || cutter == null || cutter.Length < 3) {
			if(outline != null && outline.Length > 0) {
				result.Add(outline);
			}
			return result;
		}

		List<Vector2> s = new List<Vector2>(outline);
		bool clockwise = SignedArea(s) < 0;
		if(clockwise) {
			s.Reverse();
		}
		List<Vector2> c = new List<Vector2>(cutter);
		if(SignedArea(c) < 0) {
			c.Reverse();
		}

		// A point of the outline lying on the cutter's edge (such as one left by the same cut
		// before) makes crossings ambiguous, so the cutter shrinks a hair until none does.
		Vector2 centre = Vector2.zero;
		for(int i = 0; i < c.Count; i++) {
			centre += c[i];
		}
		centre /= c.Count;
		for(int attempt = 1; attempt <= 4 && TouchesEdge(s, c); attempt++) {
			for(int i = 0; i < c.Count; i++) {
				c[i] = centre + (c[i] - centre) * (1 - 0.001f * attempt);
			}
		}

		int n = s.Count;
		int m = c.Count;
		List<Node> nodes = new List<Node>();
		int crossings = 0;
		for(int i = 0; i < n; i++) {
			nodes.Add(new Node { point = s[i], kind = VERTEX });
			Vector2 a = s[i];
			Vector2 d = s[(i + 1) % n] - a;
			// Where this edge runs inside the cutter (Cyrus-Beck): from tE to tL.
			float tE = 0, tL = 1;
			int kE = -1, kL = -1;
			bool miss = false;
			for(int k = 0; k < m && !miss; k++) {
				Vector2 q = c[k];
				Vector2 e = c[(k + 1) % m] - q;
				Vector2 outward = new Vector2(e.y, -e.x);
				float num = Vector2.Dot(outward, a - q);
				float den = Vector2.Dot(outward, d);
				if(Mathf.Abs(den) < 1e-12f) {
					miss = num > 0;
					continue;
				}
				float t = -num / den;
				if(den < 0) {
					if(t > tE) { tE = t; kE = k; }
				} else {
					if(t < tL) { tL = t; kL = k; }
				}
				miss = tE >= tL;
			}
			if(miss || tL - tE < 1e-7f) {
				continue;
			}
			if(kE >= 0 && tE > 0 && tE < 1) {
				Vector2 p = a + d * tE;
				nodes.Add(new Node { point = p, kind = ENTRY, along = kE + Along(c, kE, p) });
				crossings++;
			}
			if(kL >= 0 && tL > 0 && tL < 1) {
				Vector2 p = a + d * tL;
				nodes.Add(new Node { point = p, kind = EXIT, along = kL + Along(c, kL, p) });
				crossings++;
			}
		}

		if(crossings == 0) {
			if(Inside(s[0], c)) {
				return result;
			}
			if(PointInPolygon(c[0], s)) {
				result.Add(Finish(Keyhole(s, c, centre), clockwise));
			} else {
				result.Add(outline);
			}
			return result;
		}

		List<int> exits = new List<int>();
		for(int i = 0; i < nodes.Count; i++) {
			if(nodes[i].kind == EXIT) {
				exits.Add(i);
			}
		}
		bool[] used = new bool[nodes.Count];
		foreach(int start in exits) {
			if(used[start]) {
				continue;
			}
			List<Vector2> ring = new List<Vector2>();
			int cur = start;
			for(int guard = 0; guard < nodes.Count * 2 + 8; guard++) {
				used[cur] = true;
				ring.Add(nodes[cur].point);
				// Along the outline, outside the cutter, to where it goes in again.
				int j = (cur + 1) % nodes.Count;
				while(nodes[j].kind != ENTRY && j != cur) {
					if(nodes[j].kind == VERTEX) {
						ring.Add(nodes[j].point);
					}
					j = (j + 1) % nodes.Count;
				}
				if(j == cur) {
					break;
				}
				ring.Add(nodes[j].point);
				// Back along the cutter's edge (inside the outline) to the nearest way out.
				float from = nodes[j].along;
				int next = -1;
				float best = float.MaxValue;
				foreach(int x in exits) {
					float dist = from - nodes[x].along;
					if(dist <= 0) {
						dist += m;
					}
					if(dist < best) {
						best = dist;
						next = x;
					}
				}
				float v = Mathf.Floor(from);
				if(from - v < 1e-6f) {
					v -= 1;
				}
				while(from - v < best - 1e-6f) {
					ring.Add(c[(((int)v % m) + m) % m]);
					v -= 1;
				}
				cur = next;
				if(cur == start || used[cur]) {
					break;
				}
			}
			if(ring.Count >= 3) {
				result.Add(Finish(ring, clockwise));
			}
		}
		return result;
	}

	static Vector2[] Finish(List<Vector2> ring, bool clockwise) {
		List<Vector2> clean = new List<Vector2>();
		for(int i = 0; i < ring.Count; i++) {
			if(clean.Count == 0 || (ring[i] - clean[clean.Count - 1]).sqrMagnitude > 1e-12f) {
				clean.Add(ring[i]);
			}
		}
		if(clean.Count > 1 && (clean[0] - clean[clean.Count - 1]).sqrMagnitude <= 1e-12f) {
			clean.RemoveAt(clean.Count - 1);
		}
		if(clockwise) {
			clean.Reverse();
		}
		return clean.ToArray();
	}

	/// <summary>
	/// The outline with the cutter as a hole: out from the outline's point nearest the cutter,
	/// round the cutter the other way, and back.
	/// </summary>
	static List<Vector2> Keyhole(List<Vector2> s, List<Vector2> c, Vector2 centre) {
		int j = 0;
		for(int i = 1; i < s.Count; i++) {
			if((s[i] - centre).sqrMagnitude < (s[j] - centre).sqrMagnitude) {
				j = i;
			}
		}
		int k = 0;
		for(int i = 1; i < c.Count; i++) {
			if((c[i] - s[j]).sqrMagnitude < (c[k] - s[j]).sqrMagnitude) {
				k = i;
			}
		}
		List<Vector2> ring = new List<Vector2>();
		for(int i = 0; i <= j; i++) {
			ring.Add(s[i]);
		}
		for(int i = 0; i <= c.Count; i++) {
			ring.Add(c[((k - i) % c.Count + c.Count) % c.Count]);
		}
		for(int i = j; i < s.Count; i++) {
			ring.Add(s[i]);
		}
		return ring;
	}

	static float Along(List<Vector2> c, int k, Vector2 p) {
		Vector2 e = c[(k + 1) % c.Count] - c[k];
		float len = e.magnitude;
		return len > 0 ? Mathf.Clamp01((p - c[k]).magnitude / len) : 0;
	}

	public static float SignedArea(IList<Vector2> p) {
		float area = 0;
		for(int i = 0; i < p.Count; i++) {
			Vector2 a = p[i];
			Vector2 b = p[(i + 1) % p.Count];
			area += a.x * b.y - b.x * a.y;
		}
		return area / 2;
	}

	/// <summary>
	/// Strictly inside a convex, counter-clockwise polygon.
	/// </summary>
	static bool Inside(Vector2 p, List<Vector2> c) {
		for(int k = 0; k < c.Count; k++) {
			Vector2 e = c[(k + 1) % c.Count] - c[k];
			Vector2 r = p - c[k];
			if(e.x * r.y - e.y * r.x <= 0) {
				return false;
			}
		}
		return true;
	}

	public static bool PointInPolygon(Vector2 p, IList<Vector2> poly) {
		bool inside = false;
		for(int i = 0, j = poly.Count - 1; i < poly.Count; j = i++) {
			if((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x) {
				inside = !inside;
			}
		}
		return inside;
	}

	static bool TouchesEdge(List<Vector2> s, List<Vector2> c) {
		for(int k = 0; k < c.Count; k++) {
			Vector2 a = c[k];
			Vector2 b = c[(k + 1) % c.Count];
			Vector2 ab = b - a;
			float len = ab.sqrMagnitude;
			for(int i = 0; i < s.Count; i++) {
				float t = len > 0 ? Mathf.Clamp01(Vector2.Dot(s[i] - a, ab) / len) : 0;
				if((a + ab * t - s[i]).sqrMagnitude < 1e-8f) {
					return true;
				}
			}
		}
		return false;
	}
}
