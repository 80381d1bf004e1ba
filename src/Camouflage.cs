/*
 * Three-layer animated sprite background whose colours and shader offsets follow a chosen palette.
 * It starts black and inactive, and Blorp runs once to fade the layers' _Step values in on palette
 * 0. After that, the SetTo and SetOff methods switch palettes through SetPalette. Each palette
 * change slides the _TimeOffset of the top and middle layers by offset, and Update eases all three
 * colours toward the current palette every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Camouflage : MonoBehaviour
{
	public Palette[] palette;
	private Palette currentPalette, lastPalette;
	public Palette black;

	public SpriteRenderer top, mid, bottom;

	//Band camouflage stuff
	public float speed = 8f;
	/// <summary>
	/// Holds the inspector speed captured in Start, which is restored after BlorpIn slows speed
	/// down.
	/// </summary>
	private float initSpeed = 8f;
	public float offset = 1f;

	public AnimationCurve gestalt;
	public float timeOffset;

	public float blorpSpeed = 0.5f;
	private bool blorped;


	[HideInInspector]
	public bool active;

	/// <summary>
	/// Each layer's original _Step value, read in Awake; fade-ins ramp from zero up to these
	/// values.
	/// </summary>
	private float topStep, midStep, bottomStep;

	private float blorpT = 0f;

	/// <summary>
	/// The blocks are filled from the renderers in Awake, then edited and pushed back, so values
	/// written earlier persist between pushes.
	/// </summary>
	private MaterialPropertyBlock topBlock, midBlock, bottomBlock;

	const string step = "_Step";

	const string timeOffsetString = "_TimeOffset";
	const string timeString = "_Time";

	private void Awake()
	{
		currentPalette = black;
		top.color = currentPalette.baseColor;
		mid.color = currentPalette.baseColor;
		bottom.color = currentPalette.baseColor;

		topStep = top.material.GetFloat(step);
		midStep = mid.material.GetFloat(step);
		bottomStep = bottom.material.GetFloat(step);

		topBlock = new MaterialPropertyBlock();
		midBlock = new MaterialPropertyBlock();
		bottomBlock = new MaterialPropertyBlock();
		top.GetPropertyBlock(topBlock);
		mid.GetPropertyBlock(midBlock);
		bottom.GetPropertyBlock(bottomBlock);
	}

	void Start()
	{
		initSpeed = speed;
	}

	public void Blorp()
	{
		if(!blorped)
		{
			blorped = true;
			StartCoroutine(BlorpIn());
		}
	}

	public IEnumerator BlorpIn()
	{
		active = true;

		// Dividing speed by ten slows Update's colour easing while the fade runs.
		speed /= 10f;

		currentPalette = palette[0];
		top.color = currentPalette.topColor;
		mid.color = currentPalette.midColor;
		bottom.color = currentPalette.baseColor;

		blorpT = 0f;
		// At a blorpSpeed of 0.5, the curve is sampled across about two seconds of scaled time.
		while(blorpT < 1f)
		{
			blorpT += Time.deltaTime * blorpSpeed;

			topBlock.SetFloat(step, Mathf.Lerp(0f, topStep, gestalt.Evaluate(blorpT)));
			midBlock.SetFloat(step, Mathf.Lerp(0f, midStep, gestalt.Evaluate(blorpT)));
			bottomBlock.SetFloat(step, Mathf.Lerp(0f, bottomStep, gestalt.Evaluate(blorpT)));

			top.SetPropertyBlock(topBlock);
			mid.SetPropertyBlock(midBlock);
			bottom.SetPropertyBlock(bottomBlock);
			yield return null;
		}

		// The final values are written exactly instead of relying on the last loop step.
		topBlock.SetFloat(step, topStep);
		midBlock.SetFloat(step, midStep);
		bottomBlock.SetFloat(step, bottomStep);

		top.SetPropertyBlock(topBlock);
		mid.SetPropertyBlock(midBlock);
		bottom.SetPropertyBlock(bottomBlock);

		speed = initSpeed;
	}

	public void SetToBreakTheTargets()
	{
		SetPalette(8);

		//Faster
		topBlock.SetFloat(timeString, 2f);
		midBlock.SetFloat(timeString, 2f);
	}

	public void SetOffBreakTheTargets()
	{
		SetPalette(2);
	}

	public void SetToOptions()
	{
		SetPalette(9);
	}

	public void SetToExtras()
	{
		SetPalette(11);
	}


	public void SetOffOptions()
	{
		SetPalette(4);
	}

	public void SetOffExtras()
	{
		SetPalette(4);
	}

	public void SetToOnline()
	{
		SetPalette(10);
	}

	public void SetOffOnline()
	{
		SetPalette(1);
	}


	public Color SetPalette(int cur)
	{
		// Before Blorp has run, the palette is not switched and palette 0's middle colour is
		// returned.
		if(active)
		{
			lastPalette = currentPalette;
			currentPalette = palette[cur];
			// Forces any running fade to its finished state, so a palette change never leaves the
			// layers half faded.
			blorpT = 1f;

			topBlock.SetFloat(step, topStep);
			midBlock.SetFloat(step, midStep);
			bottomBlock.SetFloat(step, bottomStep);

			top.SetPropertyBlock(topBlock);
			mid.SetPropertyBlock(midBlock);
			bottom.SetPropertyBlock(bottomBlock);

			speed = initSpeed;

			// Stops a running BlorpIn or an earlier ChangePalette before the new slide starts;
			// because blorped stays set, Blorp cannot restart the fade.
			StopAllCoroutines();
			StartCoroutine(ChangePalette());
			return currentPalette.midColor;
		}
		return palette[0].midColor;
	}

	IEnumerator ChangePalette()
	{
		float t = 0f;

		float oldOffset = topBlock.GetFloat(timeOffsetString);

		// Raises the target offset by offset on each change (1, 2, 3 with offset 1), and the loop
		// slides from the current block value up to it.
		timeOffset = this.timeOffset += offset;

		// t runs up to π at speed per unscaled second, so a speed of 8 finishes in about 0.39
		// seconds.
		while(t < Mathf.PI)
		{
			t += Time.unscaledDeltaTime * speed;

			topBlock.SetFloat(timeOffsetString, Mathf.Lerp(oldOffset, timeOffset, t / Mathf.PI));
			midBlock.SetFloat(timeOffsetString, Mathf.Lerp(oldOffset, timeOffset, t / Mathf.PI));

			top.SetPropertyBlock(topBlock);
			// Each renderer gets its own block.
			mid.SetPropertyBlock(midBlock);

			yield return null;
		}

        // The bottom layer never gets a time offset; only the top and middle layers slide.
        topBlock.SetFloat(timeOffsetString, timeOffset);
        midBlock.SetFloat(timeOffsetString, timeOffset);
        top.SetPropertyBlock(topBlock);
        mid.SetPropertyBlock(midBlock);
	}

	void Update()
	{
		if(currentPalette == palette[8]) // Target camo
		{
			float toff = topBlock.GetFloat(timeOffsetString);

			// Scrolls the offset by 2 per second of scaled time while that palette is current.
			timeOffset = toff - Time.deltaTime * 2f;

			topBlock.SetFloat(timeOffsetString, timeOffset);
			midBlock.SetFloat(timeOffsetString, timeOffset);
			top.SetPropertyBlock(topBlock);
			mid.SetPropertyBlock(midBlock);
		}


		// Moves each colour a fraction of unscaledDeltaTime × speed toward its target, which is
		// about 13% per frame at 60 fps with speed 8.
		top.color = Color.Lerp(top.color, currentPalette.topColor, Time.unscaledDeltaTime * speed);
		mid.color = Color.Lerp(mid.color, currentPalette.midColor, Time.unscaledDeltaTime * speed);
		bottom.color = Color.Lerp(bottom.color, currentPalette.baseColor, Time.unscaledDeltaTime * speed);
	}
}
