/*
 * Drives a wavy shader on this mesh. A coroutine sets _Wavy and _Wavy2 to fresh random values
 * within plus or minus curve(t) every wiggle seconds, and t advances by wiggle each step. Update
 * writes colour c into the same property block and applies it to the renderer each frame.
 */
using UnityEngine;

public class Topstinger : MonoBehaviour {

	public AnimationCurve curve;

	public float wiggle = 0.3f;

	public float wiggleAmount = 0.1f;

	public float positionWiggleAmount = 0.1f;
	public Color c;
    private MaterialPropertyBlock mpb;
    private MeshRenderer mr;

    private const string wavy = "_Wavy";
    private const string wavy2 = "_Wavy2";
    private const string color = "_Color";


	void Start () {
		mr = GetComponent<MeshRenderer>();
  		mpb = new MaterialPropertyBlock();
		StartCoroutine(Sting());
	}

	void Update(){
		mpb.SetColor(color,c);
		mr.SetPropertyBlock(mpb);
	}
	
	System.Collections.IEnumerator Sting(){
		float t = 0;
		while(true){
			float wigg = curve.Evaluate(t);

			mpb.SetFloat(wavy, Random.Range(-wigg,wigg));
			mpb.SetFloat(wavy2, Random.Range(-wigg,wigg));

			t+=wiggle;

			yield return new WaitForSeconds(wiggle);
		}
	}
}
