/*
 * Runs a splash screen: a stinger plays after 0.25 s and the Lobby loads after waitTime. GoToNext
 * skips the wait, and CORRUPT blocks progress, counts down and quits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using FMODUnity;

public class ControllerGoToNextScreen : MonoBehaviour {
	bool corrupted;
	public TextMeshPro corruptText;

	public float waitTime = 10f;

	// Use this for initialization
	void Start () {
		Invoke("Topstinger", .25f);
		// The timed load is left out only if CORRUPT ran before Start.
		if (!corrupted) {
			Invoke("NextScreen", waitTime);
		}
	}

	void Topstinger(){
		RuntimeManager.PlayOneShot("event:/Topstinger");
	}

	public void CORRUPT () {
		corrupted = true;
		StartCoroutine(CorruptRoutine());
	}

	IEnumerator CorruptRoutine()
	{
		// Shows 3, 2, 1, 0 for one second each, then quits about 4 s later.
		for (int i = 0; i <= 3; i ++) {
			corruptText.text = LocalizedText.GetText(262).Replace("#",string.Empty+(3-i));
			yield return new WaitForSeconds(1);
		}

		Application.Quit ();
	}

	public void GoToNext () {
		if (!corrupted) {
			CancelInvoke ("NextScreen");
			NextScreen ();
		}
	}

	public void NextScreen ()
	{
		SceneManager.LoadSceneAsync ("Lobby");
	}
}
