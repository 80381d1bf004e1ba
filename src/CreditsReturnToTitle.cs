/*
 * Passes a return-to-title request on to GameManager.instance.
 */
using UnityEngine;

public class CreditsReturnToTitle : MonoBehaviour {

	public void ReturnToTitle()
	{
		GameManager.instance.ReturnToTitle();
	}
}
