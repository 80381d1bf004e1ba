/*
 * Turns this component off as soon as it starts; recording is a fixed false.
 */
using UnityEngine;

public class TrailerRecordingDisable : MonoBehaviour {

	public const bool recording = false;

	void Start(){
		enabled = false;
	}

}
