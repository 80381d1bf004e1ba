/*
 * Feeds texture t to the sprite renderer's main texture through a MaterialPropertyBlock on every
 * frame, in edit mode as well. If sort is on, Start also places the sprite on the background or
 * foreground sorting layer based on its z position.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class RenderTextureModifier : MonoBehaviour
{
	public Texture t;

	[Range(0f, 2f)]
	public float strength;

	public float offset = 0.5f;

	public bool sort;

	public static string backgroundLayer = "parallax2";

	public static string foregroundLayer = "Frg";

	public MaterialPropertyBlock mpb;

	private SpriteRenderer sr;

	private const string mainTex = "_MainTex";

	private void Start()
	{
		sr = GetComponent<SpriteRenderer>();
		if (sort)
		{
			sr.sortingLayerName = backgroundLayer;
			// The sorting order is minus the truncated z: z = -3 gives order 3 and moves to the
			// foreground layer, while z = 2 gives -2 and stays in the background.
			sr.sortingOrder = -(int)base.transform.position.z;
			if (sr.sortingOrder > 0)
			{
				sr.sortingLayerName = foregroundLayer;
			}
		}
		mpb = new MaterialPropertyBlock();
		SetPropertyBlock();
	}

	private void SetPropertyBlock()
	{
		// Update can run in edit mode before Start has created the block, and this null check
		// skips that case.
		if (mpb != null)
		{
			mpb.SetTexture("_MainTex", t);
			sr.SetPropertyBlock(mpb);
		}
	}

	private void Update()
	{
		SetPropertyBlock();
	}
}
