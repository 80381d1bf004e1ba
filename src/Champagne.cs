/*
 * Holds references to a cork and two champagne particle systems; it has no behaviour of its own.
 */
using UnityEngine;

public class Champagne : MonoBehaviour {

	public Transform corkTF;
	public Cork cork;
	public ParticleSystem champyBurst;
	public ParticleSystem champySpray;
}
