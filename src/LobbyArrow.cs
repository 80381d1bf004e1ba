/*
 * Gives a lobby arrow a nudge. Blep jumps it blepDistance along its axis in the sign of dir and
 * sets color to blepColor. Update then eases both back, toward the rest position cached in Start
 * and toward white, at a rate of 12 per unscaled second.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyArrow : MonoBehaviour {

	public float blepDistance;
	public Color blepColor;
	public int dir;
	Vector3 targetPosition;
	Color targetColor;
	Color color;
	public Transform lockIcon;
	RectTransform rt;
    MeshRenderer mr;

	public bool vertical;

    public bool playSound = true;

	void Awake ()
	{
		mr = GetComponent<MeshRenderer>();
	}

	// Use this for initialization
	void Start () {

		rt = (RectTransform)transform;
		targetPosition = rt.anchoredPosition;

		targetColor = Color.white;
		color = targetColor;
	}
	
	// Update is called once per frame
	void Update () {

		rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, targetPosition, 12f * Time.unscaledDeltaTime);
		color = Color.Lerp(color, targetColor, 12f * Time.unscaledDeltaTime);
	}

	public void Blep()
	{
		if (vertical)
		{
			rt.anchoredPosition = targetPosition + Vector3.up * dir * blepDistance;
		}
		else
		{
			rt.anchoredPosition = targetPosition + Vector3.right * dir * blepDistance;
		}

		color = blepColor;

		if (playSound)
		{
			FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Nav");
		}
	}

	/// <summary>
	/// The arrow's mesh is hidden only when a lock icon is assigned, and mr is fetched in Awake so
	/// it is ready before Start runs.
	/// </summary>
	public void Lock()
	{
		if (lockIcon != null)
        {
			mr.enabled = false;
			lockIcon.gameObject.SetActive(true);
		}
	}
}
