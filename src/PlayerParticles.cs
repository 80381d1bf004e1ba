/*
 * Holds scene references to a player's particle systems, meteor and glomp renderers, trail and gib
 * objects, stars and emote object, plus the curves that shape some of them; it has no behaviour of
 * its own.
 */
using UnityEngine;

public class PlayerParticles : MonoBehaviour
{
	public ParticleSystem lightningParticle;

	public ParticleSystem slideGrassEmitter;

	public ParticleSystem slideSnowEmitter;

	public ParticleSystem slideWaterEmitter;

	public ParticleSystem springParticle;

	public ParticleSystem rocketJumpAerial;

	public ParticleSystem rocketJumpEmitter;

	public ParticleSystem rocketJumpJetpack;

	public ParticleSystem superSpinClockwise;

	public ParticleSystem superSpinCounterClockwise;

	public ParticleSystem superPivotClockwise;

	public ParticleSystem superPivotCounterClockwise;

	public ParticleSystem musicNote;

	public ParticleSystem snowParticles;

	public ParticleSystem slideSparksLeft;

	public ParticleSystem slideSparksRight;

	public AnimationCurve slideSparksCurve;

	public MeshRenderer airMeteor;

	public MeshRenderer airGlomp;

	public GameObject[] meteorTrails;

	public GameObject gibs;

	public GameObject dizzy;

	public LittleStar[] littleStars;

	public AnimationCurve airMeteorCurve;

	public AnimationCurve airGlompCurve;

	public GameObject emotesGameObject;

	/// <summary>
	/// Hidden from the Inspector, and nothing in this class assigns it.
	/// </summary>
	[HideInInspector]
	public Emotes emotes;
}
