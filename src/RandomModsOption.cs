/*
 * Mutator option that randomizes mutators when activated. Its alternate action saves the current
 * mods into the slot given by its sibling index.
 */
using UnityEngine;
using UnityEngine.UI;

public class RandomModsOption : MutatorOption
{
	private int x;

	public override void Start()
	{
		x = base.transform.GetSiblingIndex();
		defaultColor = GetComponent<Image>().color;
	}

	protected override void Update()
	{
		base.transform.rotation = Quaternion.Lerp(base.transform.rotation, Quaternion.identity, 12f * Time.unscaledDeltaTime);
	}

	public override void Activate()
	{
		MutatorMenu.instance.Randomize();
	}

	public override void ActivateAlt()
	{
		ModManager.instance.SaveMods(x);
		Debug.Log("Save current modifiers");
		// Tilts the option to 335 degrees as feedback; Update eases it back upright at 12 times
		// the unscaled frame time.
		base.transform.eulerAngles = new Vector3(0f, 0f, 335f);
	}
}
