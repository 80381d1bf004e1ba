/*
 * Attaches no behavior, because its Start method is empty.
 */
using UnityEngine;

public class DisableIfConsole : MonoBehaviour {

	void Start () {
	}
	
}
