/*
 * Pulses a UI element's X and Y scale around its starting X scale with a sine wave on unscaled
 * time, so pausing does not stop it.
 */
using UnityEngine;

public class Pulse : MonoBehaviour
{
	private float initScale;

	private RectTransform rt;

	public float amplitude;

	public float speed;

	private void Start()
	{
		rt = GetComponent<RectTransform>();
		initScale = rt.localScale.x;
	}

	private void Update()
	{
		float num = initScale + amplitude * Mathf.Sin(speed * Time.unscaledTime);
		rt.localScale = new Vector3(num, num, 1f);
	}
}
