/*
 * Positions and fires the particle effects for the game from one scene singleton, whose spawn
 * methods move a shared ParticleSystem to the requested point and then Play or Emit it. Some
 * effects also pick a variant from the current level's zone. Smoke renderers are given
 * per-queue-slot copies of one smoke material whose stencil values differ. The file also holds a
 * growable ring-buffer queue and a serializable settings record.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ParticleManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so callers must not use it before this component has woken.
	/// </summary>
	public static ParticleManager instance;
	public static string terrainTagGrass = "Grass";

	public ParticleSystem[] explosion;
	public ParticleSystem smokeExplosion;
	public ParticleSystem grassExplosion;
	public ParticleSystem clashExplosion;
	public ParticleSystem shrapnel;
	public ParticleSystem smoke;
	public ParticleSystem bubblesmoke;
	public ParticleSystem jumpSmoke;
	public ParticleSystem jumpGrass;
	public ParticleSystem jumpSnow;
	public ParticleSystem shieldExplosion;
	public ParticleSystem dirt;
	public ParticleSystem tankSplash;
	public ParticleSystem tankSplashUnderwater;
	public ParticleSystem skipSplash;
	public ParticleSystem slideGrass;
	public ParticleSystem squanchExplosion;
	public ParticleSystem squanchTrails;
	public ParticleSystem meteorTrails;
	public ParticleSystem bumpSparks;
	/// <summary>
	/// Cached main-module handles; writing to them changes the live systems. Awake needs bumpSparks
	/// to have a first child that carries a ParticleSystem.
	/// </summary>
	private ParticleSystem.MainModule bumpSparksMain;
	private ParticleSystem.MainModule bumpSparksCircleMain;
	public ParticleSystem bumpSparksSmall;

	public ParticleSystem landingSparks;
	public ParticleSystem sparkBlip;
	public ParticleSystem blorp;
	public ParticleSystem corkParticle;

	public GameObject deathExplosion;
	public GameObject squanchDistortion;
	public ParticleSystem[] petals;
	public ParticleSystem dandelion;

	public Material smokeMat;
	/// <summary>
	/// Also used as the particle count for explosions and shield breaks.
	/// </summary>
	const int smokeMatListLength = 30;
	List<Material> smokeMatList;
	Queue<ParticleSystemRenderer> smokeQueue;

	public ParticleSystem particleSnow;
	public ParticleSystem targetBreak;
	public ParticleSystem dankSmoke;
	public ParticleSystem iceShards;
	public ParticleSystem snowflakes;
	public ParticleSystem[] spawnConfettis;
	public ParticleSystem crateExplosion;

	const string stencil = "_Stencil";

	void Awake()
	{
		instance = this;
		// Pinned to the origin so spawn positions given in world space are not offset by a parent
		// placement.
		transform.position = Vector3.zero;
		smokeQueue = new Queue<ParticleSystemRenderer> ();
		PopulateSmokeList ();
		bumpSparksMain = bumpSparks.main;
		bumpSparksCircleMain = bumpSparks.transform.GetChild (0).GetComponent<ParticleSystem> ().main;
	}

	void PopulateSmokeList()
	{
		smokeMatList = new List<Material> ();

		// The inclusive bound builds 31 materials, with stencil values running from 100 (index 0)
		// down to 70 (index 30).
		for (int i = 0; i <= smokeMatListLength; i++)
		{
			Material newSmokeMat = new Material (smokeMat);
			newSmokeMat.SetFloat (stencil, 100 - i);
			smokeMatList.Add (newSmokeMat);
		}
	}
	/// <summary>
	/// Gives the newest renderer material 0 and reassigns materials to the older renderers by their
	/// queue order. Null entries, or entries equal to the new renderer, are dropped rather than
	/// re-enqueued. Tracing [A,B] plus C: A gets material 1 and goes to the back, then B is
	/// dequeued and gets material 1 as well, leaving [C,A,B]. Any exception is discarded silently.
	/// </summary>
	public void AddToSmokeQueue(ParticleSystemRenderer newRenderer)
	{
		try{
			if (newRenderer != null)
			{
				newRenderer.sharedMaterial = smokeMatList [0];
				smokeQueue.Enqueue (newRenderer);
				if (smokeQueue.Count > 2)
				{
					for (int i = smokeQueue.Count - 2, s = 0; s < i; s++)
					{
						var renderer = smokeQueue.Dequeue ();
						if (renderer != null && !renderer.Equals (newRenderer))
						{
							// The modulo keeps the index inside the 31-entry material list.
							renderer.sharedMaterial = smokeMatList [(s + 1) % smokeMatList.Count];
							smokeQueue.Enqueue (renderer);
						}
					}
				}
				if (smokeQueue.Count > 1)
				{
					var renderer = smokeQueue.Dequeue ();
					if (renderer != null && !renderer.Equals (newRenderer))
					{
						// The count is read after the dequeue, so it is one lower than the queue
						// size before this step.
						renderer.sharedMaterial = smokeMatList [smokeQueue.Count - 1];
						smokeQueue.Enqueue (renderer);
					}
				} 
			}
		}
		catch
		{

		}
	}
	/// <summary>
	/// The character index selects a confetti system and must be within the spawnConfettis array.
	/// </summary>
	public void SpawnConfetti(int character, Vector3 pos)
	{
		spawnConfettis [character].transform.position = pos;
		spawnConfettis [character].Play ();
	}

	public void SpawnBlorp(Vector3 pos)
	{
		blorp.transform.position = pos;
		blorp.Play ();
	}

	public void SpawnMeteorBlip(Vector3 pos)
	{
		sparkBlip.transform.position = pos;
		sparkBlip.Play ();
	}

	public void SpawnSnow(Vector3 pos)
	{
		particleSnow.transform.position = pos;
		particleSnow.Play ();
	}

	public void SpawnIceShards(Vector3 pos)
	{
		if (iceShards) {
			iceShards.transform.position = pos;
			iceShards.Play ();
		}
	}

	public void SpawnSnowflakes(Vector3 pos)
	{
		snowflakes.transform.position = pos;
		snowflakes.Play ();
	}

	/// <summary>
	/// Underwater shots emit a fixed burst of bubbles. Otherwise smoke is played, and the given
	/// spark system is only aimed.
	/// </summary>
	public void shoot(Vector3 pos, Vector3 forward, ParticleSystem spark, bool isUnderwater)
	{
		if (isUnderwater)
		{
			bubblesmoke.transform.position = pos;
			bubblesmoke.transform.forward = forward;
			bubblesmoke.Emit (12);
		}
		else
		{
			smoke.transform.position = pos;
			smoke.transform.forward = forward;
			spark.transform.position = pos;
			spark.transform.forward = forward;

			smoke.Play ();
		}

	
	}
	public void Land(Vector3 pos, Vector3 up, float magnitude)
	{
		landingSparks.transform.position = pos;
		landingSparks.transform.forward = up;
		// The count rounds up, so a magnitude of 2.1 emits 3 sparks.
		landingSparks.Emit (Mathf.CeilToInt(magnitude));
	
	}
	public void shootBlank(Vector3 pos, Vector3 forward)
	{
		smoke.transform.position = pos;
		smoke.transform.forward = forward;

		smoke.Emit (10);
	}
	public void corkDies(Vector3 pos)
	{
		corkParticle.transform.position = pos;
		corkParticle.Emit (15);
	}
	public void spawnDank(Vector3 pos)
	{
		dankSmoke.transform.position = pos;
		dankSmoke.Play ();
	}
	public void deathParticles(Vector3 pos)
	{
		GameObject go = Instantiate (deathExplosion);
		// The instance sits 5 units toward negative Z from the point and is destroyed after 6
		// seconds.
		go.transform.position = pos - Vector3.forward * 5f;
		Destroy (go, 6f);
	}
	public void petalBurst(Vector3 pos, float angle, int type)
	{
		// Dreamland takes precedence over Rust Valley. Only the petal branch checks that type is
		// within range, and no effect spawns in any other zone or when there is no playlist.
		if (GameManager.currentPlaylist != null && GameManager.currentPlaylist.GetCurrentLevel ().IsInZone (Map.Zone.Dreamland))
		{
			// Dandelion
			dandelion.transform.position = pos;
			// An angle of 0 gives Euler(-90, 90, 0).
			dandelion.transform.rotation = Quaternion.Euler (-angle - 90f, 90f, 0f);
			dandelion.Emit (8);		
		}
		else if (GameManager.currentPlaylist != null && GameManager.currentPlaylist.GetCurrentLevel ().IsInZone (Map.Zone.RustValley) && type < petals.Length)
		{
			// Rust Valley
			petals[type].transform.position = pos;
			petals[type].transform.rotation = Quaternion.Euler (-angle - 90f, 90f, 0f);
			petals[type].Emit (5);	
		}
	}
	/// <summary>
	/// Only the grass tag spawns anything. In Tankorage it plays snow instead, and a null or other
	/// tag does nothing.
	/// </summary>
	public void jumpTerrain(Vector3 pos, float angle, string terrainTag)
	{
		if (terrainTag != null)
		{
			if (terrainTag.Equals (terrainTagGrass))
			{
				if (GameManager.currentPlaylist != null && GameManager.currentPlaylist.GetCurrentLevel ().IsInZone (Map.Zone.Tankorage))
				{
					// Snow
					jumpSnow.transform.position = pos;
					jumpSnow.transform.rotation = Quaternion.Euler (270f - angle, 90f, 0f);
					jumpSnow.Play ();
				}
				else
				{
					// Grass
					jumpGrass.transform.position = pos;
					jumpGrass.transform.rotation = Quaternion.Euler (270f - angle, 90f, 0f);
					jumpGrass.Emit (12);
				}
			}
		}
	}
	/// <summary>
	/// Same choice as the angle overload, but the effect is aimed along the given up vector.
	/// </summary>
	public void jumpTerrain(Vector3 pos, Vector3 up, string terrainTag)
	{
		if (terrainTag != null)
		{
			if (terrainTag.Equals (terrainTagGrass))
			{
				if (GameManager.currentPlaylist != null && GameManager.currentPlaylist.GetCurrentLevel ().IsInZone (Map.Zone.Tankorage))
				{
					// Snow
					jumpSnow.transform.position = pos;
					jumpSnow.transform.forward = up;
					jumpSnow.Play ();
				}
				else
				{
					// Grass
					jumpGrass.transform.position = pos;
					jumpGrass.transform.forward = up;
					jumpGrass.Emit (12);
				}
			}
		}
	}
	public void jump(Vector3 pos, float angle)
	{
		jumpSmoke.transform.position = pos;
		jumpSmoke.transform.rotation = Quaternion.Euler (angle - 90f, 90f, 0f);
		jumpSmoke.Emit (15);
	}

	public void spawnExplosion(Vector3 pos, ParticleSystem explosion, float scale = 1f)
	{
		// The scale stays on the shared system until the next call sets it again.
		explosion.transform.localScale = new Vector3 (scale, scale, scale);
		explosion.transform.position = pos;
		explosion.Emit (smokeMatListLength);
	}

	public void spawnExplosion(Vector3 pos, int character, float scale = 1f)
	{
		// The character index selects that player's explosion from the explosion array.
		spawnExplosion (pos, explosion [character], scale);
	}

	public void spawnGrassExplosion(Vector3 pos, Vector3 normal)
	{
		grassExplosion.transform.forward = normal;
		grassExplosion.transform.position = pos;
		grassExplosion.Emit (10);
	}

	public void spawnSmokeExplosion(Vector3 pos)
	{
		spawnExplosion (pos, smokeExplosion, 1f);
	}

	public void spawnShieldBreak(Vector3 pos)
	{
		shieldExplosion.transform.position = pos;
		shieldExplosion.Emit (smokeMatListLength);
	}
	public void spawnTargetBreak(Vector3 pos)
	{
		targetBreak.transform.position = pos + Vector3.forward * 2f;
		targetBreak.Play ();		
	}

	public void spawnSquanch(Vector3 pos, float angle)
	{
		squanchTrails.transform.position = pos;
		squanchTrails.transform.rotation = Quaternion.Euler (-angle - 90f, 90f, 0f);
		squanchTrails.Play ();
	}

	public void spawnSquanch(Vector3 pos, Vector2 angle)
	{
		GameObject go = Instantiate (squanchDistortion);
		go.transform.position = pos - Vector3.forward * 5f;
		Destroy (go, 6f);

		squanchTrails.transform.position = pos;
		squanchTrails.transform.forward = angle;
		squanchTrails.Play ();
	}

	/// <summary>
	/// Clash particles take colours from the two players' explosion gradients by picking randomly
	/// between them. Both p1 and p2 must index into the explosion array.
	/// </summary>
	public void spawnClash(Vector3 pos, int p1, int p2)
	{
		ParticleSystem.MinMaxGradient tempGradient = new ParticleSystem.MinMaxGradient ();
		tempGradient.mode = ParticleSystemGradientMode.TwoGradients;
		var b = clashExplosion.colorOverLifetime;
		var c = explosion [p1].colorOverLifetime;
		tempGradient.gradientMin = c.color.gradient;
		tempGradient.gradientMax = explosion [p2].colorOverLifetime.color.gradient;

		b.color = tempGradient;
		clashExplosion.transform.position = pos;
		clashExplosion.Emit (50);
		shrapnel.transform.position = pos;
		// The integer Range excludes its upper bound, so this emits 5 to 7 shrapnel particles.
		shrapnel.Emit (UnityEngine.Random.Range (5, 8));
	}
	public void spawnDirt(Vector3 pos, Vector3 normal)
	{
		
	}
	public void spawnTankSplash(Vector3 pos, float mag, bool enter)
	{
		tankSplash.transform.position = pos;
		// The cast truncates, so a magnitude of 10 emits 6 surface droplets, plus 10 underwater
		// when entering.
		tankSplash.Emit ((int)(mag * 0.6f));
		if (enter)
		{
			tankSplashUnderwater.transform.position = pos;
			tankSplashUnderwater.Emit ((int)mag);
		}
	}
	public void spawnSkipSplash(Vector3 pos)
	{
		skipSplash.transform.position = pos;
		skipSplash.Emit (15);
	}
	public void spawnSlideGrass(Vector3 pos)
	{
		slideGrass.transform.position = pos;
		slideGrass.Emit(UnityEngine.Random.Range(2,5));
	}
	public void spawnCrateExplosion(Vector3 pos)
	{
		crateExplosion.transform.position = pos;
		crateExplosion.Play ();
	}
	public void spawnBumpSpark(Vector3 pos, float magnitude = 20f)
	{
		// Magnitudes are capped at 80, and anything below 1 uses the small spark effect with no
		// sizing.
		magnitude = (Mathf.Min(80f, magnitude));
		if (magnitude < 1f)
		{
			
			bumpSparksSmall.transform.position = pos - Vector3.forward * 5f;

			bumpSparksSmall.Play ();
		}
		else
		{
			bumpSparks.transform.position = pos - Vector3.forward * 5f;
			// A magnitude of 20 gives size 3.3, circle speed 3 and circle size 0.6. At the cap of
			// 80 these become 7.2, 6 and 1.2.
			bumpSparks.startSize = magnitude * 0.065f + 2f;
			bumpSparksCircleMain.startSpeedMultiplier = magnitude * 0.05f + 2f;
			bumpSparksCircleMain.startSize = bumpSparksCircleMain.startSpeedMultiplier * 0.2f;
			bumpSparks.Play ();
		}
	}
}

/// <summary>
/// Fixed-array ring buffer that doubles its capacity when full and allows indexed reads relative to
/// the front.
/// </summary>
public class IndexedQueue<T>
{
	private T[] array;
	private int start;
	private int len;

	public IndexedQueue(int initialBufferSize)
	{
		array = new T[initialBufferSize];
		start = 0;
		len = 0;
	}

	public void Enqueue(T t)
	{
		if (len == array.Length)
		{
			// When full, len equals the old length, so the modulo by len unwraps the items in
			// order into the start of the new array.
			T[] newArr = new T[array.Length * 2];
			for (int i = 0; i < len; i++)
			{
				newArr [i] = array [(start + i) % len];
			}
			start = 0;
			array = newArr;
		}
		array [(start + len) % array.Length] = t;
		len++;
	}

	public T Dequeue()
	{
		Debug.Log ("Start: " + start);
		T t = array [start];
		start = (start + 1) % array.Length;
		len--;
		return t;
	}

	public int Count
	{
		get { return len; }
	}

	public T this[int index]
	{
		// Index 0 is the front. The index is not checked against Count.
		get { return array [(start + index) % array.Length]; }
	}
}

[Serializable]
public class Settings
{
	public bool fancyFoliage;
	public bool monoAudio;
	public bool screenShake;

	public Settings()
	{
		fancyFoliage = true;
		monoAudio = false;
		screenShake = true;
	}
}
