/*
 * A bomb target that takes its owner's team and color, turns and fades in, then spawns an
 * explosion after two timed waits. Start finds the owner either from a player set directly or from
 * Photon instantiation data holding a spawned flag and a player index, then starts the countdown
 * at once. Explode waits initDelay, switches to the fast shrink rate, waits quickDelay and then
 * detonates.
 */
using UnityEngine;
using System.Collections;
using FMODUnity;

public class BombTarget : Photon.MonoBehaviour
{
	public float shrinkRate;
	public float shrinkRateFast;
	public float initDelay;
	public float quickDelay;
	public GameObject explosion;
	
	public Color color;
	[HideInInspector]
	public PlayerData daddy;	
	[HideInInspector]
	public int daddyID = 2;
	[HideInInspector]
	public bool playerSpawned;
	[HideInInspector]
	public bool active;
	
	public SpriteRenderer spr;
	public Animator anim;
	public SpriteRenderer spr2;
	
	Quaternion targetRot;
	
	public AfterlifeTarget buddyTargetScript;
	const string play = "Play";
	
	void Start()
	{	
		// Half a turn around z from the spawn angle; Update eases the rotation toward it.
		targetRot = Quaternion.Euler(transform.eulerAngles + new Vector3(0,0,180));
		
		if (daddy)
		{
			daddyID = daddy.GetTeamID();
			Color colorTemp = daddy.GetColor();
			// Alpha drops by one here and StartExplosion adds one back, so a player alpha of 1
			// ends at 1.
			color = colorTemp - new Color(0, 0, 0, 1);
		}
		else if (photonView.instantiationData != null && NetworkManager.Online() && photonView.instantiationData.Length > 1)
		{
			playerSpawned = (bool)photonView.instantiationData[0];
			daddy = GameManager.instance.GetPlayer ((int)photonView.instantiationData[1]);
			if (daddy)
			{
				daddyID = daddy.GetTeamID();
				Color colorTemp = daddy.GetColor();
				color = colorTemp - new Color(0, 0, 0, 1);
			}
		}
		
		spr.color = color;
		spr2.color = color;
		
		StartExplosion(); //Can't be a coroutine because scripts call it the same frame as they are made
	}
	
	void Update()
	{
		if (active)
		{
			transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, 2 * Time.deltaTime);
			// Below alpha .98 it eases toward the owner color; after that it eases toward white,
			// and the partner dot follows.
			if (spr.color.a < .98f) spr.color = Color.Lerp(spr.color, color, 4 * Time.deltaTime);
			else 
			{
				spr.color = Color.Lerp(spr.color, Color.white, 3 * Time.deltaTime);
				if (buddyTargetScript != null) buddyTargetScript.dotspr.color = Color.Lerp(spr.color, Color.white, 3 * Time.deltaTime);
			}
			spr2.color = spr.color;
		}
		else 
		{
			spr.color = Color.Lerp(spr.color, new Color (1,1,1,0), 3 * Time.deltaTime);
			spr2.color = spr.color;
		}
		
		if (!GameManager.instance.bombs.SpawningBombs() || GameManager.instance.GameOver())
		{
			// Only targets not placed by a player are cleared when bomb spawning stops or the game
			// ends.
			if (!playerSpawned)
			{
				StopAllCoroutines();
				Destroy (gameObject);
				if (buddyTargetScript != null && buddyTargetScript.centerDot != null) Destroy (buddyTargetScript.centerDot.gameObject);
			}
		}
	}
	
	public void StartExplosion()
	{
		active = true;
		color += new Color(0, 0, 0, 1);

		anim.SetTrigger(play);
		StartCoroutine (Explode ());
	}
	
	IEnumerator Explode()
	{
		yield return new WaitForSeconds(initDelay);
		
		shrinkRate = shrinkRateFast;
		
		yield return new WaitForSeconds(quickDelay);
		Detonate();
	}
	
	public void Detonate()
	{
		GameObject boom = Instantiate (explosion, transform.position, Quaternion.identity) as GameObject;
		// The explosion gets the same owner and team ID as this target.
		boom.GetComponent<ExplosionScript>().daddy = daddy;
		boom.GetComponent<ExplosionScript>().daddyID = daddyID;
		RuntimeManager.PlayOneShot ("event:/Impact_Terrain", transform.position);
		if (buddyTargetScript != null) buddyTargetScript.centerDot.SetActive(false);
		StopAllCoroutines();
		Destroy (gameObject);
	}
}
