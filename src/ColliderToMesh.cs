/*
 * Turns the outlines of the PolygonCollider2D components on this object and its children into one
 * rendered mesh, and in play mode can trace each outline with a looping LineRenderer. Flip
 * refreshes the collider list, can seed a Bezier curve from the first outline, and mirrors that
 * curve. Rebuild then triangulates each outline into a submesh and merges the submeshes into the
 * MeshFilter, so polygonColliders must already be filled by Flip, LineRenderBuild or serialized
 * data. While the editor is not playing, Update snaps the object's position to a half-unit grid
 * when snap is set.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[RequireComponent(typeof (MeshFilter)), RequireComponent(typeof (MeshRenderer)), RequireComponent(typeof (PolygonCollider2D)), ExecuteInEditMode]
public class ColliderToMesh : MonoBehaviour {
	[HideInInspector]
	public PolygonCollider2D[] polygonColliders;
	/// <summary>
	/// Holds one triangulated mesh per collider, in the same order as polygonColliders, so index i
	/// pairs each mesh with the transform of collider i when combining.
	/// </summary>
	List < Mesh > childMeshes;
	MeshFilter mf;
	float depth = 0;
	public bool generateBezier;
	public bool noFoliage;
	public bool xflip;
	public bool yflip;
	public bool snap;
	public float zOffset;
	float snapValue = 0.5f;
	Material m;
	List < LineRenderer > lr;
	public bool flipFoliage = true;
	public bool notSnow;
	/// <summary>
	/// Channels are written on a 0 to 255 scale and divided by 255 to get Unity's 0 to 1 range, so
	/// 229 becomes about 0.9.
	/// </summary>
	Color lineColor = new Color(229.0f, 233.0f, 255.0f, 255.0f) / 255; // white

	[HideInInspector]
	public float threshold = 0.1f;

	void Start() {
		if(gameObject.layer == 0) {
			gameObject.layer = LayerMask.NameToLayer("TerrainIsland");
		}

		if(GetComponent<MeshRenderer>().sharedMaterial == null) {
			GetComponent<MeshRenderer>().sharedMaterial = (Resources.Load("Terrain") as Material);
		}

		// Outline renderers are created only while playing, only for the
		// DestructibleColliderToMesh subtype, and only when notSnow is false.
		if(Application.isPlaying && this is DestructibleColliderToMesh && !notSnow) {
			lr = new List < LineRenderer > ();
			AddLineRenderer();
			LineRenderBuild();
		}
	}

	/// <summary>
	/// Adds one child object with a LineRenderer in local space so the outline follows this
	/// object's transform, and loop closes the last point back to the first. The Snow material is
	/// loaded once and reused.
	/// </summary>
	void AddLineRenderer() {
		var childGameobjectsADD = new GameObject();
		childGameobjectsADD.transform.SetParent(this.transform, false);
		lr.Add(childGameobjectsADD.AddComponent < LineRenderer > ());
		lr[lr.Count - 1].useWorldSpace = false;
		lr[lr.Count - 1].startColor = lineColor;
		lr[lr.Count - 1].endColor = lineColor;
		lr[lr.Count - 1].loop = true;

		if(m == null) {
			m = Resources.Load < Material > ("Snow");
		}
		lr[lr.Count - 1].material = m;
	}

	void LineRenderBuild() {
		// Re-reads the colliders on each call so the renderers follow the current outlines. A
		// renderer is added whenever collider index i has none yet, and renderer i takes collider
		// i's points, lifted to z 0.1 by GetV3FromV2.
		polygonColliders = GetComponentsInChildren < PolygonCollider2D > ();
		for(int i = 0; i < polygonColliders.Length; i++) {
			if(lr.Count <= i) {
				AddLineRenderer();
			}
			lr[i].positionCount = polygonColliders[i].points.Length;

			lr[i].SetPositions(System.Array.ConvertAll < Vector2, Vector3 > (polygonColliders[i].points, GetV3FromV2));
			lr[i].textureMode = LineTextureMode.Tile;

		}
	}

	public static Vector3 GetV3FromV2(Vector2 v2) {
		return new Vector3(v2.x, v2.y, 0.1f);
	}

	public void Flip() {

		polygonColliders = GetComponentsInChildren < PolygonCollider2D > ();

		// Only the first collider seeds a curve, because the break ends the loop after one pass
		// and clearing generateBezier stops seeding on a later call. Its points are offset by this
		// object's world position and get no handles.
		if(generateBezier && this.GetComponent < BezierCurve > () == null) {
			for(int j = 0; j < polygonColliders.Length; j++) {
				BezierCurve bc = polygonColliders[j].gameObject.AddComponent < BezierCurve > ();
				gameObject.AddComponent < BezierPolygon > ().noCurvature = true;
				for(int i = 0; i < polygonColliders[j].points.Length; i++) {
					bc.AddPointAt((Vector3)polygonColliders[j].points[i] + transform.position).handleStyle = BezierPoint.HandleStyle.None;
				}
				generateBezier = false;
				break;
			}
		}

		// curve and poly are read from this object, not from collider i, and each flip flag is
		// cleared the first time it runs, so a flip is applied once however many colliders there
		// are.
		for(int i = 0; i < polygonColliders.Length; i++) {
			BezierCurve curve = GetComponent < BezierCurve > ();
			BezierPolygon poly = GetComponent < BezierPolygon > ();
			// xflip negates the local y of every anchor and of its handles, mirroring across the x
			// axis; handle2 is written only for Broken handles.
			if(xflip) {
				if(curve != null) {
					BezierPoint[] points = curve.GetAnchorPoints();

					for(int j = (points.Length - 1); j >= 0; j--) {
						points[j].transform.localPosition = new Vector3(points[j].transform.localPosition.x, -points[j].transform.localPosition.y, 0);
						if(points[j].handleStyle == BezierPoint.HandleStyle.Broken) {
							points[j].handle2 = new Vector3(points[j].handle2.x, -points[j].handle2.y, 0);
						}
						points[j].handle1 = new Vector3(points[j].handle1.x, -points[j].handle1.y, 0);
					}
				}
				if(poly) {
					poly.reverseBuildDirection = !poly.reverseBuildDirection;
				}
				xflip = false;
			}
			// yflip does the same with x negated, mirroring across the y axis; only this branch
			// calls SetDirty on the curve.
			if(yflip) {
				if(curve != null) {
					BezierPoint[] points = curve.GetAnchorPoints();

					for(int j = (points.Length - 1); j >= 0; j--) {
						points[j].transform.localPosition = new Vector3(-points[j].transform.localPosition.x, points[j].transform.localPosition.y, 0);
						if(points[j].handleStyle == BezierPoint.HandleStyle.Broken) {
							points[j].handle2 = new Vector3(-points[j].handle2.x, points[j].handle2.y, 0);
						}
						points[j].handle1 = new Vector3(-points[j].handle1.x, points[j].handle1.y, 0);
					}
					curve.SetDirty();
				}
				if(poly) {
					poly.reverseBuildDirection = !poly.reverseBuildDirection;
				}
				yflip = false;
			}
		}
	}
	/// <summary>
	/// Builds a fresh combined mesh on each call. It makes one triangulated submesh per entry of
	/// polygonColliders, merges them with each collider's local-to-world matrix, then rewrites the
	/// UVs and recomputes the normals.
	/// </summary>
	public void Rebuild() {

		bool flip = false;
		mf = GetComponent < MeshFilter > ();

		childMeshes = new List < Mesh > ();

		for(int i = 0; i < polygonColliders.Length; i++) {
			Mesh subMesh = new Mesh();

			List < Vector2 > colliderPoints = new List < Vector2 > ();

			colliderPoints.AddRange(polygonColliders[i].points);

			int pCount = colliderPoints.Count;

			Vector2[] colliderPointsAsVector2 = colliderPoints.ToArray();
			polygonColliders[i].points = colliderPointsAsVector2;
			Vector3[] vertices = new Vector3[pCount];
			Vector2[] uvs = new Vector2[pCount];

			for(int j = 0; j < pCount; j++) {
				Vector2 thisVertex = colliderPointsAsVector2[j];
				vertices[j] = new Vector3(thisVertex.x, thisVertex.y, 0);
				// Each point is moved by minus the collider object's world position, rotated by
				// minus its z angle and divided by its local scale. For a point (3,1), position
				// (1,1), no rotation and scale (2,1), this gives (1,0).
				vertices[j].x = vertices[j].x - polygonColliders[i].transform.position.x;
				vertices[j].y = vertices[j].y - polygonColliders[i].transform.position.y;
				vertices[j] = Quaternion.Euler(0, 0, -polygonColliders[i].transform.rotation.eulerAngles.z) * vertices[j];

				vertices[j] = new Vector3(vertices[j].x / polygonColliders[i].transform.localScale.x, vertices[j].y / polygonColliders[i].transform.localScale.y);

				uvs[j] = thisVertex;
			}

			// Triangulator gets the collider points in the same order as vertices, so its indices
			// address those vertices directly.
			Triangulator tr = new Triangulator(colliderPointsAsVector2);
			int[] indices = tr.Triangulate();
			subMesh.vertices = vertices;

			subMesh.triangles = indices;

			// This reads the mesh left on the filter by the previous build. If its first normal
			// faces the same way as the camera's forward vector (dot product above 0), the index
			// list is reversed, which flips the winding of every triangle, and flip is set. The
			// old mesh is replaced only after this loop, so every collider gets the same answer.
			if(mf.sharedMesh != null && mf.sharedMesh.normals != null && mf.sharedMesh.normals.Length > 0 && Vector3.Dot(CameraController.GetCamera().transform.forward, mf.sharedMesh.normals[0]) > 0) {
				subMesh.triangles = subMesh.triangles.Reverse().ToArray();
				flip = true;
			}

			subMesh.uv = uvs;
			childMeshes.Add(subMesh);
		}

		CombineInstance[] combine = new CombineInstance[childMeshes.Count];
		for(int i = 0; i < combine.Length; i++) {
			combine[i].mesh = childMeshes[i];
			combine[i].transform = polygonColliders[i].transform.localToWorldMatrix;
		}

		// A new mesh becomes the filter's mesh, and the submeshes are merged into it as a single
		// submesh with their matrices applied.
		mf.mesh = new Mesh();
		mf.sharedMesh.CombineMeshes(combine, true, true);

		// UVs become each combined vertex's x and y, so the texture is laid out by the world-space
		// positions.
		Vector2[] combinedUVs = new Vector2[mf.sharedMesh.vertices.Length];
		for(int u = 0; u < combinedUVs.Length; u++) {
			combinedUVs[u] = (Vector2)mf.sharedMesh.vertices[u];
		}
		mf.sharedMesh.uv = combinedUVs;

		Vector3[] norms = mf.sharedMesh.vertices;
		// NormalSolver gets 0 when the triangles were reversed and 180 otherwise.
		if(flip) {
			NormalSolver.RecalculateNormals(mf.sharedMesh, 0);
		} else {
			NormalSolver.RecalculateNormals(mf.sharedMesh, 180);
		}
		if(Application.isPlaying && this is DestructibleColliderToMesh && !notSnow) {
			LineRenderBuild();
		}

	}

	/// <summary>
	/// Within each collider, compares every ordered pair of unequal points. It copies point j's x
	/// onto point k when the two differ by less than threshold, then does the same for y. With
	/// threshold 0.1, j at (1,2) and k at (1.05,5) turn k into (1,5). Later pairs see earlier
	/// changes, so the result depends on point order.
	/// </summary>
	void Snap() {
		for(int i = 0; i < polygonColliders.Length; i++) {
			Vector2[] points = polygonColliders[i].points;
			for(int j = 0; j < points.Length; j++) {
				for(int k = 0; k < points.Length; k++) {
					if(!points[j].Equals(points[k])) {
						if(Mathf.Abs(points[j].x - points[k].x) < threshold) {
							points[k] = new Vector2(points[j].x, points[k].y);
						}

						if(Mathf.Abs(points[j].y - points[k].y) < threshold) {
							points[k] = new Vector2(points[k].x, points[j].y);
						}
					}
				}
			}
			polygonColliders[i].points = points;
		}
	}


	void Update() {
		// With snapValue 0.5, s is 2, so an x of 1.3 becomes round(2.6)/2 = 1.5; z is set to depth
		// plus zOffset.
		if(!Application.isPlaying) {
			if(snap) {
				float s = 1 / snapValue;
				float x, y, z;
				Vector3 pos = transform.position;
				x = Mathf.Round(pos.x * s) / s;
				y = Mathf.Round(transform.position.y * s) / s;
				z = depth + zOffset;
				transform.position = new Vector3(x, y, z);
			}
		}
	}
	/// <summary>
	/// Gives each triangle one random color on its three vertices. A vertex shared by several
	/// triangles keeps the color of the last triangle that lists it.
	/// </summary>
	void setColorVertices(Mesh mesh) {
		Vector3[] vertices = mesh.vertices;
		int[] triangles = mesh.triangles;
		Color[] colors = new Color[vertices.Length];
		Color randomColor = getRandomColor();
		for(int i = 0; i < triangles.Length; i++) {
			int v = triangles[i];
			if(i % 3 == 0) {
				randomColor = getRandomColor();
			}
			colors[v] = randomColor;
		}
		mesh.colors = colors;
	}
	Color getRandomColor() {
		float r = Random.Range(0.0f, 1.0f);
		float g = Random.Range(0.0f, 1.0f);
		float b = Random.Range(0.0f, 1.0f);
		return new Color(r, g, b);
	}
}
