/*
 * Scrolls the renderer's main texture vertically by 0.04 units per second of game time, working on
 * an instanced copy of its material.
 */
using UnityEngine;

public class RainNoiseScroll : MonoBehaviour
{
	private Material m;

	private MaterialPropertyBlock mpb;

	private const string mainTex = "_MainTex";

	private void Start()
	{
		m = GetComponent<Renderer>().material;
		mpb = new MaterialPropertyBlock();
	}

	private void Update()
	{
		m.SetTextureOffset("_MainTex", new Vector2(0f, Time.time * 0.04f));
	}
}
