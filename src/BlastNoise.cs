using UnityEngine;

public class BlastNoise : MonoBehaviour
{
	public SpriteRenderer blastParticle;
	public Animator blastParticleAnim;

	public int character;

	public float blastParticleStep = 1f;
	public float blastParticleTimeScale = 15f;

	private MaterialPropertyBlock mpb;

	// Start is called before the first frame update
	void Start()
    {
		blastParticleAnim.SetInteger("char", character);

		mpb = new MaterialPropertyBlock();
		// The existing block is read first so that the other properties already on the renderer
		// are kept.
		blastParticle.GetPropertyBlock(mpb);
    }

    // Update is called once per frame
    void Update()
    {
		// Written every frame so that changes made in the inspector at run time are shown.
		mpb.SetFloat("_Step", blastParticleStep);
		mpb.SetFloat("_TimeScale", blastParticleTimeScale);
		blastParticle.SetPropertyBlock(mpb);
    }
}
