/*
 * Builds and recolors the level's terrain decoration. Rebuild creates petal materials and reruns
 * the curve, polygon, collider-mesh and tile builders, gathering their polygon colliders. It then
 * tints the tagged background tiles and scatters grass and flowers along the collider edges. Tile
 * opacity comes from linecast distances to terrain, and grass placement widens the bounds that
 * RandomSpot samples. At runtime it scales parallax layers by camera zoom, recolors flower petals
 * to player colors when a level initializes, and shatters, deactivates or sinks a destroyed
 * player's petals, neon and crates. DrawGrass and SpawnDandelion depend on polygonColliders and m,
 * which only Rebuild fills.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;

[ExecuteInEditMode]
public class TerrainManager : MonoBehaviour {

	/// <summary>
	/// Set in Awake; the static RandomSpot reads its bounds through this reference.
	/// </summary>
	public static TerrainManager instance;

	public TerrainObject terrain;
	public TileGenerator tileGenerator;

	public LayerMask mask;
	public LayerMask islandmask;
	List<PolygonCollider2D> polygonColliders;

	public List<Neon> neonList = new List<Neon>();

	/// <summary>
	/// Optional linecast origins; when non-empty they replace this object's position in the tile
	/// fading and grass occlusion tests.
	/// </summary>
	public Transform[] raynodes;

	private FoliageWaver[] foliage;
	private Parallax[] parallax;

	/// <summary>
	/// Bounds of placed grass: DrawGrass resets them to ±10000, drawgrass widens them, and
	/// RandomSpot samples inside them.
	/// </summary>
	public float xMin;
	public float yMin;
	public float xMax;
	public float yMax;
	public float xBoundsOffset;
	public float yBoundsOffset;

	public bool hideGrass;
	public bool dontRedoGrass;
	bool randomizeBackground;

	/// <summary>
	/// Camera size at Awake, or 14 without a camera; if the camera later zooms out to 28,
	/// LateUpdate passes 28 / 14 = 2 to each Parallax.
	/// </summary>
	public float referenceSize;

	void Awake() {

		instance = this;
		referenceSize = CameraController.GetCamera() != null ? CameraController.GetCamera().orthographicSize : 14f;

	}

	void OnEnable() {
		// Petal recoloring waits for the level-initialized event; OnDisable removes the handler so
		// a disabled manager stops reacting.
		EventManager.OnLevelInitialized += InitializeFoliage;

	}

	void OnDisable() {

		EventManager.OnLevelInitialized -= InitializeFoliage;
	}

	void Start() {

		if (CameraController.GetCamera() != null) {
			CameraController.GetCamera().backgroundColor = terrain.backgroundColor;
		}

		RenderSettings.ambientLight = new Color(0.9f, 0.9f, 0.9f);

		terrain.grassParticle.SetColor("_TintColor", terrain.color);

		if (Application.isPlaying) {
			// Parallax layers are gathered only in play mode, matching the Application.isPlaying
			// guard in LateUpdate.
			parallax = FindObjectsOfType<Parallax>();
		}



	}

	void InitializeFoliage() {

		// Petals are recolored only in Rust Valley levels with at least one active player and
		// outside target mode.
		if (GameManager.instance != null && GameManager.instance.activePlayers.Count > 0 && GameManager.currentPlaylist != null && GameManager.currentPlaylist.GetCurrentLevel().IsInZone(Map.Zone.RustValley) && !GameManager.IsTargetMode()) { // create new petals
			if (GameManager.IsOnWinScreen()) {

				// Stays 0 if no winner with a character is found; with teams active, the winner's
				// captain's character ID is used instead.
				int winningColor = 0;
				foreach (PlayerData pd in GameManager.instance.activePlayers) {
					if (pd.IsWinner() && pd.character != null) {
						if (ModManager.TeamsActive()) {
							winningColor = pd.GetCaptain().character.characterID;
						} else {
							winningColor = pd.character.characterID;
						}
						break;
					}
				}

				foliage = FindObjectsOfType<FoliageWaver>();
				for (int i = 0; i < foliage.Length; i++) {
					// Types 1 to 5 mark recolorable petals, and type stores the color ID plus one,
					// so character 2 gives type 3, which is what OnDestroyPlayer matches with
					// charID + 1.
					if ((foliage[i].type > 0 && foliage[i].type < 6)) {
						foliage[i].SetColor(winningColor);
						foliage[i].type = winningColor + 1;
					}
				}
			} else {
				foliage = FindObjectsOfType<FoliageWaver>();
				for (int i = 0; i < foliage.Length; i++) {
					if ((foliage[i].type > 0 && foliage[i].type < 6)) {
						// Each petal independently takes the team ID of a randomly chosen active
						// player.
						int charId = GameManager.instance.activePlayers[UnityEngine.Random.Range(0, GameManager.instance.activePlayers.Count)].GetTeamIDFriendlyFireAgnostic();
						foliage[i].SetColor(charId);
						foliage[i].type = charId + 1;
					}
				}
			}

		}
	}

	void LateUpdate() {

		if (Application.isPlaying && CameraController.GetCamera() != null) {
			// Parallax runs outside the lobby, or inside it while the main menu's behindTheDoor
			// object is active.
			if (LobbyManager.instance == null || ((MainMenuManager.instance != null) && MainMenuManager.instance.behindTheDoor.activeSelf)) {
				float cameraSizeDelta = CameraController.GetCamera().orthographicSize / referenceSize;
				for (int i = 0; i < parallax.Length; i++) {
					parallax[i].HandleParallax(cameraSizeDelta);
				}
			}
		}

	}

	public static Vector3 RandomSpot() {

		// Each axis is lerped with its own random factor; z is 0 because the value is built as a
		// Vector2.
		return new Vector2(Mathf.Lerp(instance.xMin, instance.xMax, GameManager.instance.RandomFloat()), Mathf.Lerp(instance.yMin, instance.yMax, GameManager.instance.RandomFloat()));

	}

	public void OnDestroyPlayer(int charID) {
		if (GameManager.instance.PlayingInArena()) {
			// make any scaling petals shatter, deactivate floating neon, sink floating crates
			if (foliage != null) {
				for (int i = 0; i < foliage.Length; i++) {
					if (foliage[i] != null && foliage[i].gameObject != null) {
						if (foliage[i].type == charID + 1) {
							// Random delay between 0 and 0.5 so a player's petals don't all burst
							// together.
							foliage[i].ForceExplode(UnityEngine.Random.value / 2);
						}
					}
				}
			}
			if (NeonHandler.instance != null) {
				for (int i = 0; i < NeonHandler.instance.neon.Count; i++) {
					if (NeonHandler.instance.neon[i].character == charID) {
						NeonHandler.instance.neon[i].Deactivate();
					}
				}
			}

			if (CrateHandler.instance != null) {
				for (int i = 0; i < CrateHandler.instance.crates.Count; i++) {
					if (CrateHandler.instance.crates[i].character == charID) {
						CrateHandler.instance.crates[i].Sink();
					}
				}
			}
		}
	}

	void DrawBackground() {
		GameObject[] go;
		// Tints every Terrain-tagged sprite and the camera background with the same color.
		go = GameObject.FindGameObjectsWithTag("Terrain");
		for (int i = 0; i < go.Length; i++) {
			if (go[i].GetComponent<SpriteRenderer>()) {
				go[i].GetComponent<SpriteRenderer>().color = terrain.backgroundColor;
			}
		}

		CameraController.GetCamera().backgroundColor = terrain.backgroundColor;

	}

	public IEnumerator SpawnTerrain(GameObject[] go) {

		// The yield follows indices 0, 4, 8 and so on, so the first frame evaluates one object and
		// each later frame evaluates four.
		for (int i = 0; i < go.Length; i++) {
			evaluate(go[i]);
			if (i % 4 == 0) {
				yield return null;
			}
		}

	}

	public void DrawTerrain(GameObject[] go) {
		for (int i = 0; i < go.Length; i++) {
			evaluate(go[i]);
		}
	}

	/// <summary>
	/// Fades one background tile by its distance to terrain, and destroys it if the result would be
	/// nearly invisible.
	/// </summary>
	void evaluate(GameObject go) {
		RaycastHit2D hitinit = Physics2D.Linecast(transform.position, go.transform.position, mask.value);

		float dist = 10000f;
		// With ray nodes, dist is the minimum over all nodes. A node whose linecast hits nothing
		// counts as 0, as does a hit at the world origin. The name ends up holding the last node's
		// hit point.
		if (raynodes.Length > 0) {
			for (int c = 0; c < raynodes.Length; c++) {
				RaycastHit2D hit = Physics2D.Linecast(raynodes[c].position, go.transform.position, mask.value);
				float testdist = 0;
				if (hit) {
					testdist = Vector3.Distance(go.transform.position, hit.point);
				}
				if (hit.point == new Vector2(0, 0)) {
					testdist = 0;
				}
				go.name = string.Empty + hit.point.x + "," + hit.point.y;
				if (testdist < dist) {
					dist = testdist;
				}
			}
		} else {
			if (hitinit) {
				dist = Vector3.Distance(go.transform.position, hitinit.point);
			}
		}


		// An island collider less than 5 units away, along the line back toward this object, also
		// forces full distance 0.
		RaycastHit2D hit2 = Physics2D.Linecast(go.transform.position, transform.position, islandmask.value);
		if ((hit2.collider != null) && hit2.distance < 5f) {
			dist = 0;
		}

		SpriteRenderer[] sr = go.GetComponentsInChildren<SpriteRenderer>();
		// Example: falloffConstant 10, falloffMultiplier 5 and dist 4 give alpha 1.2; with
		// opacityMultiplier 0.5 and opacityConstant 0.1, opacity is 0.7.
		float alpha = (terrain.falloffConstant - dist) / terrain.falloffMultiplier;
		float opacity = alpha * terrain.opacityMultiplier + terrain.opacityConstant;

		// The threshold includes opacityNoise, so a tile survives whenever noise could still raise
		// it above 0.005.
		if (opacity + terrain.opacityNoise < 0.005f) {			//opacity too low
			DestroyImmediate(go);
		} else {
			for (int i = 0; i < sr.Length; i++) {
				Color newcolor = terrain.color;
				// RGB comes from the gradient, while alpha uses a second, independent noise
				// sample.
				newcolor = terrain.tilecolor.Evaluate(opacity + Random.value * terrain.opacityNoise);
				sr[i].color = new Color(newcolor.r, newcolor.g, newcolor.b, opacity + Random.value * terrain.opacityNoise);

				if (terrain.scalePattern) {
					// Multiplies the tile's current scale rather than setting it.
					sr[i].transform.localScale = sr[i].transform.localScale * (1.25f * opacity + Random.value * terrain.opacityNoise);
				}
			}


		}
	}

	public void Redraw(GameObject[] go, Vector3 pos) {
	}

	/// <summary>
	/// Pushes each object one unit directly away from pos and back. With t rising by 3 per unscaled
	/// second, the motion lasts about a third of a second and peaks at t = 0.5.
	/// </summary>
	public IEnumerator RedrawTerrain(GameObject[] go, Vector3 pos) {
		//start original position
		Vector3[] initpos = new Vector3[go.Length];
		for (int i = 0; i < go.Length; i++) {
			initpos[i] = go[i].transform.position;
		}

		//sinusoidal back & forth
		float t = 0f;

		while (t < 1) {
			t += Time.unscaledDeltaTime * 3;
			//set new position
			for (int i = 0; i < go.Length; i++) {
				if (go[i] != null) {
					go[i].transform.position = Vector3.Lerp(initpos[i], initpos[i] + (initpos[i] - pos).normalized, Mathf.Sin(t * Mathf.PI));
				}
			}
			yield return null;
		}

		// t overshoots 1, so the final positions are restored exactly; destroyed objects are
		// skipped.
		for (int i = 0; i < go.Length; i++) {
			if (go[i] != null) {
				go[i].transform.position = initpos[i];
			}
		}

	}

	IEnumerator DrawTerrain(GameObject go) {
		float min = 10000;
		float max = 0;

		SpriteRenderer[] sr = go.transform.GetComponentsInChildren<SpriteRenderer>();

		for (int i = 0; i < sr.Length; i++) {

			for (int j = 0; j < sr.Length; j++) {
				Color col = terrain.color;
				sr[j].color = new Color(col.r, col.g, col.b, 1);
			}
			if (i % 4 == 0) {
				yield return null;
			}


		}



	}

	/// <summary>
	/// Walks every collider edge and places a blade about every grassRate unit, then runs a
	/// separate pass along the first-to-last point segment.
	/// </summary>
	void DrawGrass() {
		Quaternion prevrot;
		float angle;
		float grassRate = 1; // units between grass
		xMin = 10000;
		yMin = 10000;
		yMax = -10000;
		xMax = -10000;
		int islandlayer = LayerMask.NameToLayer("TerrainIsland");

		prevrot = Quaternion.identity;
		List<PolygonCollider2D> islandColliders = new List<PolygonCollider2D>();
		List<PolygonCollider2D> otherColliders = new List<PolygonCollider2D>();
		// Island colliders are moved to the front; prevrot carries over from one collider to the
		// next, so this order affects which corners are skipped.
		for (int i = 0; i < polygonColliders.Count; i++) {
			if (polygonColliders[i].gameObject.layer == islandlayer) {
				islandColliders.Add(polygonColliders[i]);
			} else {
				otherColliders.Add(polygonColliders[i]);
			}
		}
		polygonColliders = islandColliders;
		polygonColliders.AddRange(otherColliders);
		for (int i = 0; i < polygonColliders.Count; i++) {
			float rate = 0;
			bool drawnLast = false;

			for (int p = 0; p < polygonColliders[i].points.Length; p++) {
				Vector3 vec1 = polygonColliders[i].points[p];
				// Points get the collider's local z rotation and scale. Without a ColliderToMesh,
				// they are then offset by the parent's position before the parent's scale is
				// applied.
				vec1 = Quaternion.Euler(0, 0, polygonColliders[i].transform.localRotation.eulerAngles.z) * new Vector3(vec1.x * polygonColliders[i].transform.localScale.x, vec1.y * polygonColliders[i].transform.localScale.y, 0);

				Vector3 vec2 = Vector3.zero;
				if (p != 0) {
					vec2 = polygonColliders[i].points[p - 1];
				} else {
					// Point 0 pairs with the last point, so the wrap-around edge is included in
					// this loop.
					vec2 = polygonColliders[i].points[polygonColliders[i].points.Length - 1];
				}
				vec2 = Quaternion.Euler(0, 0, polygonColliders[i].transform.localRotation.eulerAngles.z) * new Vector3(vec2.x * polygonColliders[i].transform.localScale.x, vec2.y * polygonColliders[i].transform.localScale.y, 0);

				ColliderToMesh collectToMush = polygonColliders[i].GetComponent<ColliderToMesh>();
				if (collectToMush == null) {
					vec1 += polygonColliders[i].transform.parent.position;
					vec2 += polygonColliders[i].transform.parent.position;

					vec1 = new Vector3(vec1.x * polygonColliders[i].transform.parent.localScale.x, vec1.y * polygonColliders[i].transform.parent.localScale.y, 0);
					vec2 = new Vector3(vec2.x * polygonColliders[i].transform.parent.localScale.x, vec2.y * polygonColliders[i].transform.parent.localScale.y, 0);
				}

				// noFoliage ends the point loop for this collider; the closure pass also stops at
				// its first step.
				if (collectToMush != null && collectToMush.noFoliage) {
					break;
				}

				// rate carries leftover distance between edges. Example: with edges of 2.5 and 3,
				// blades land at t = 1, 0.6 and 0.2 of the first edge, and the leftover -0.5 makes
				// the second edge start at rate 2.5.
				float dist = Vector2.Distance(vec1, vec2);
				rate += dist;

				if (drawnLast) {
					drawnLast = false;
				}

				while (rate > 0) {

					drawnLast = true;

					Vector3 pos = Vector3.Lerp(vec1, vec2, rate / dist) + polygonColliders[i].transform.position;
					Vector2 linepos = Vector2.Lerp(vec1, vec2, 0.5f);

					angle = 0;

					if (collectToMush != null && collectToMush.flipFoliage) {
						angle = 180;
					}

					// Default test: a linecast from this object to a point half a unit short of
					// the blade.
					RaycastHit2D down = Physics2D.Linecast(transform.position, pos - (pos - transform.position).normalized / 2, mask.value);

					Vector3 rayDirVector = Vector2.zero;

					if (polygonColliders[i].gameObject.layer == islandlayer) {
						// Island edges instead cast perpendicular to the edge, starting 0.1 off
						// the surface on the side chosen by angle.
						down = Physics2D.Raycast(pos + (Quaternion.Euler(0, 0, 90 + angle) * (vec1 - vec2)).normalized * 0.1f, Quaternion.Euler(0, 0, 90) * (vec1 - vec2), Mathf.Infinity, islandmask.value);
					} else if (raynodes.Length > 0) {
						// The loop stops at the first node with a clear linecast, so a null
						// collider afterwards means at least one node can see the spot.
						for (int c = 0; c < raynodes.Length; c++) {
							down = Physics2D.Linecast(raynodes[c].position, pos - (pos - raynodes[c].position).normalized / 2, mask.value);
							rayDirVector = ((raynodes[c].position) - (pos - (pos - raynodes[c].position).normalized / 2)).normalized;

							if (down.collider == null) {
								c = raynodes.Length; // time to quit
							}
						}
					}

					// Aligns the blade with the edge direction from vec2 to vec1, turned 180
					// degrees when flipFoliage is set.
					Quaternion rot = Quaternion.Euler(0, 0, angle + 180 / Mathf.PI * Mathf.Atan2(vec1.y - vec2.y, vec1.x - vec2.x));
					// On an island with a surface hit within 1 unit, the blade follows that hit's
					// normal instead.
					if (polygonColliders[i].gameObject.layer == islandlayer && down.distance < 1f) {
						rot = Quaternion.LookRotation(Vector3.forward, down.normal);
					}

					// A blade is placed only when it turns less than 91 degrees from the previous
					// rotation; prevrot updates either way, so one sharp corner skips a single
					// spot.
					if (prevrot == Quaternion.identity || Quaternion.Angle(rot, prevrot) < 91) {
						if (polygonColliders[i].gameObject.layer == islandlayer) {
							// A ray that hits nothing reports distance 0, so island grass needs an
							// actual hit farther than 0.01.
							if (down.distance > .01f) {
								GameObject grass = drawgrass(pos, rot);
								grass.name = string.Empty + p;
							}
						} else {
							if (down.collider == null) {
								GameObject grass = drawgrass(pos, rot);
								grass.name = string.Empty + p + " dot:  " + Vector3.Dot(rot * Vector3.up, rayDirVector);
							}
						}

						prevrot = rot;
					} else {
						prevrot = rot;
					}

					rate -= grassRate;
				}

			}

			Vector3 vecFirst = polygonColliders[i].points[0];
			vecFirst = Quaternion.Euler(0, 0, polygonColliders[i].transform.localRotation.eulerAngles.z) * new Vector3(vecFirst.x * polygonColliders[i].transform.localScale.x, vecFirst.y * polygonColliders[i].transform.localScale.y, 0);

			Vector3 vecLast = polygonColliders[i].points[polygonColliders[i].points.Length - 1];
			vecLast = Quaternion.Euler(0, 0, polygonColliders[i].transform.localRotation.eulerAngles.z) * new Vector3(vecLast.x * polygonColliders[i].transform.localScale.x, vecLast.y * polygonColliders[i].transform.localScale.y, 0);

			ColliderToMesh collectToMesh = polygonColliders[i].GetComponent<ColliderToMesh>();

			if (collectToMesh == null) {
				vecFirst += polygonColliders[i].transform.parent.position;
				vecLast += polygonColliders[i].transform.parent.position;
				vecFirst = new Vector3(vecFirst.x * polygonColliders[i].transform.parent.localScale.x, vecFirst.y * polygonColliders[i].transform.parent.localScale.y, 0);
				vecLast = new Vector3(vecLast.x * polygonColliders[i].transform.parent.localScale.x, vecLast.y * polygonColliders[i].transform.parent.localScale.y, 0);
			}

			// draw point-to-point for polygon closure

			int counter = Mathf.RoundToInt(Vector2.Distance(vecFirst, vecLast) / grassRate);

			for (int k = 0; k < counter; k++) {


				if (collectToMesh != null && collectToMesh.noFoliage) {
					break;
				}

				Vector3 pos = Vector3.Lerp(vecFirst, vecLast, k / (float)counter) + polygonColliders[i].transform.position;
				Vector2 linepos = Vector2.Lerp(vecFirst, vecLast, 0.5f);

				angle = 0;
				if (collectToMesh != null && collectToMesh.flipFoliage) {
					angle = 180;
				}

				RaycastHit2D down = Physics2D.Raycast(pos + (Quaternion.Euler(0, 0, 90 + angle) * (vecFirst - vecLast)).normalized * 0.1f, Quaternion.Euler(0, 0, 90) * (vecFirst - vecLast), Mathf.Infinity, islandmask.value);

				// Ray-node linecasts here only replace down for non-island colliders, and only
				// island colliders place grass below.
				if (polygonColliders[i].gameObject.layer != islandlayer && raynodes.Length > 0) {
					for (int j = 0; j < raynodes.Length; j++) {
						down = Physics2D.Linecast(raynodes[j].position, pos - (pos - raynodes[j].position).normalized / 2, mask.value);

						if (down.collider == null) {
							j = raynodes.Length; // quit earlier, at least one node was attached instead of contacting terrain.
						}
					}
				}

				Quaternion rot = Quaternion.Euler(0, 0, angle + 180 / Mathf.PI * Mathf.Atan2(vecFirst.y - vecLast.y, vecFirst.x - vecLast.x));

				// This pass uses a stricter 80-degree limit and updates prevrot only when the
				// angle passes.
				if (prevrot == Quaternion.identity || Quaternion.Angle(rot, prevrot) < 80) {
					if (polygonColliders[i].gameObject.layer == islandlayer) {
						if (down.distance > .01f) {
							drawgrass(pos, rot).name = "Weird";
						}
					}

					prevrot = rot;
				}



			}
		}
	}

	/// <summary>
	/// Spawns one grass blade, and sometimes a flower too, widening the placement bounds to include
	/// pos.
	/// </summary>
	GameObject drawgrass(Vector3 pos, Quaternion rot) {
		if (pos.y > yMax) {
			yMax = pos.y;
		} else if (pos.y < yMin) {
			yMin = pos.y;
		}

		if (pos.x > xMax) {
			xMax = pos.x;
		} else if (pos.x < xMin) {
			xMin = pos.x;
		}

		// A fixed small negative z draws the blade in front of sprites at z 0.
		pos.z = -0.07f;

		GameObject grass = null;

		//foliage stuff
		if (Random.Range(0, terrain.dandelionRarity) == 0 && terrain.foliage.Length > 0) {
			grass = SpawnDandelion(pos, rot, m);
		}

		grass = (GameObject.Instantiate(terrain.grass, pos, rot));
		Vector3 sca;
		// With grassRandomMultiplier 1, randomness falls between 1.0 and 1.5, and x and y share
		// that one factor before the per-axis multipliers.
		float randomness = 1.5f - UnityEngine.Random.value * terrain.grassRandomMultiplier / 2;
		sca = new Vector3(Mathf.Abs(grass.transform.localScale.x * randomness * (Random.Range(0, 2) * 2 - 1)) * terrain.grassSizeMultiplier.x, grass.transform.localScale.y * randomness * terrain.grassSizeMultiplier.y, 1);
		grass.transform.localScale = sca;

		// Parented under the first child while keeping world position and rotation.
		grass.transform.SetParent(this.transform.GetChild(0), true);

		grass.transform.SetAsLastSibling();

		// Sets the color on the shared material, which affects every renderer that uses it.
		grass.GetComponent<Renderer>().sharedMaterial.SetColor(color, terrain.color);

		// pick a grass
		int spriteIndex = Random.Range(0, terrain.grassSprites.Length);
		// Index 0 keeps the prefab's own sprite.
		if (spriteIndex != 0) {
			grass.GetComponent<SpriteRenderer>().sprite = terrain.grassSprites[spriteIndex];
		}
		return grass;
	}

	public bool forceRedFlowers = true;
	/// <summary>
	/// Spawns a random foliage prefab with a randomized scale, one of the petal materials, and a
	/// FoliageWaver type.
	/// </summary>
	GameObject SpawnDandelion(Vector3 pos, Quaternion rot, Material[] m) {
		GameObject grass = null;
		int foliageObject = Random.Range(0, terrain.foliage.Length);
		grass = (GameObject.Instantiate(terrain.foliage[foliageObject], pos, rot));

		Vector3 sca = Vector3.zero;

		// handle dandelion scaling

		if (terrain.dandelionScaleXYSeperate) {
			// The axes get independent factors; with dandelionScaleRandomness 0.4, each one falls
			// between 0.6 and 1 before dandelionScale is applied.
			sca = new Vector3(Mathf.Abs(grass.transform.localScale.x * (1 - UnityEngine.Random.value * terrain.dandelionScaleRandomness)), grass.transform.localScale.y * (1 - UnityEngine.Random.value * terrain.dandelionScaleRandomness), 1) * terrain.dandelionScale;
		} else {
			float scale = (1 - UnityEngine.Random.value * terrain.dandelionScaleRandomness);
			sca = new Vector3(Mathf.Abs(grass.transform.localScale.x * scale), grass.transform.localScale.y * scale, 1) * terrain.dandelionScale;
		}
		grass.transform.localScale = sca;
		grass.transform.SetParent(this.transform.GetChild(0), true);

		// light colors

		int colorIndex = Random.Range(0, m.Length);
		// Pins every flower to material index 2, so m needs at least three entries.
		if (forceRedFlowers) {
			colorIndex = 2;
		}

		grass.GetComponent<Renderer>().sharedMaterial = m[colorIndex];

		if (terrain.playlist == TerrainObject.Playlist.RustValley) {
			// In Rust Valley, type = prefab index + 1 + color index; any other playlist uses 5.
			grass.GetComponent<FoliageWaver>().type = foliageObject + 1 + colorIndex;
		} else {
			grass.GetComponent<FoliageWaver>().type = 5;
		}
		return grass;
	}

	MaterialPropertyBlock[] mpb;
	/// <summary>
	/// Petal materials, one slot per petal color, created in Rebuild and used by SpawnDandelion.
	/// </summary>
	Material[] m;
	const string color = "_Color";
	const string charredColor = "_CharredColor";
	const string color2 = "_Color2";
	public void Rebuild() {

		// At most five materials are created; any slots past the fifth stay null.
		m = new Material[terrain.petalColors.Length];
		mpb = new MaterialPropertyBlock[terrain.petalColors.Length];

		int i = 0;
		for (i = 0; i < Mathf.Min(5, m.Length); i++) {
			// Each material copies foliage[0]'s shader and properties, then sets the base and
			// charred colors to the terrain color and the secondary color to its petal color.
			m[i] = new Material(terrain.foliage[0].GetComponent<Renderer>().sharedMaterial.shader);
			m[i].CopyPropertiesFromMaterial(terrain.foliage[0].GetComponent<Renderer>().sharedMaterial);
			m[i].SetColor(color, terrain.color);
			m[i].SetColor(charredColor, terrain.color);
			m[i].SetColor(color2, terrain.petalColors[i]);
		}

		// The components are found first, then rebuilt in order: curves, flips, Bezier polygons,
		// then collider meshes, whose colliders feed DrawGrass.
		BezierPolygon[] bp = FindObjectsOfType<BezierPolygon>();
		ColliderToMesh[] ctm = FindObjectsOfType<ColliderToMesh>();

		CurveBuilder[] cb = FindObjectsOfType<CurveBuilder>();
		for (i = 0; i < cb.Length; i++) {
			cb[i].Rebuild();
		}

		for (i = 0; i < ctm.Length; i++) {
			ctm[i].Flip();
		}

		for (i = 0; i < bp.Length; i++) {
			bp[i].Rebuild();
		}

		polygonColliders = new List<PolygonCollider2D>();
		for (i = 0; i < ctm.Length; i++) {
			ctm[i].Rebuild();
			polygonColliders.AddRange(ctm[i].polygonColliders);
		}

		// The tile generator rebuilds before the Background-tagged tiles are found and faded.
		tileGenerator.Rebuild();

		{
			GameObject[] go = GameObject.FindGameObjectsWithTag("Background");
			DrawTerrain(go);
			DrawBackground();
			if (!hideGrass && !dontRedoGrass) DrawGrass();

			// Runs a GameObject through scripts for previously randomized elements 

			if (randomizeBackground) {

				// One unseeded generator is shared by every randomizer in this pass.
				System.Random rnd = new System.Random();

				BackgroundRandomizer[] garbage = FindObjectsOfType<BackgroundRandomizer>();
				for (i = 0; i < garbage.Length; i++) {
					garbage[i].Rebuild(rnd);
				}
			}

		}

	}

}
