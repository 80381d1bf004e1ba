/*
 * Preset entry in the mutator menu. Activating it either randomizes the mods, or sets the game
 * mode (unless gameModeAgnostic) and loads activeMods. It then refreshes the menu and, when
 * hosting online, syncs the mods. Update eases the rotation and scale back to rest, and
 * PresetActive checks whether the active mods match.
 */
using UnityEngine;
using FMODUnity;


public class DevSaveModifiersOption : SaveModifiersOption
{

	public bool random;
	public ModManager.Mod[] activeMods;
	public ModManager.GameMode activeGameMode;
	public bool gameModeAgnostic;
	public int cheat;

	protected override void Update()
	{
		
		Vector3 euler = transform.eulerAngles;
		// Once within .05 of rest, the value is set exactly so the easing stops.
		if (Mathf.Abs(euler.z) > .05f)
		{
			transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.identity, 12 * Time.unscaledDeltaTime);
		}
		else
		{
			transform.rotation = Quaternion.identity;
		}

		if (Mathf.Abs(transform.localScale.x - initScale.x) > .05f)
		{
			transform.localScale = Vector3.Lerp(transform.localScale, initScale, 12 * Time.unscaledDeltaTime);
		}
		else
		{
			transform.localScale = initScale;
		}

	}

	public override void Activate ()
	{
		Click();
		if (random)
		{
			ModManager.Randomize(false);
		}
		else {
			if (!gameModeAgnostic)
				ModManager.SetGameMode(activeGameMode);
			ModManager.instance.LoadDevMods(activeMods, mutatorNameIndex);
			ModManager.presetIndex = mutatorNameIndex;

		}

		// Activating the preset with name index 92 increments cheat. Only when cheat reaches
		// exactly 30 does it play a sound, raise the save to level 30 and save.
		if(mutatorNameIndex==92){
			cheat++;
			if(cheat==30){
				RuntimeManager.PlayOneShot("event:/CheatCode");
				SaveData.current.IncrementLevelTo30();
				SaveLoad.Save ();

			}
		}

		Debug.Log ("Load current modifiers");
		MutatorMenu.instance.RefreshAll ();
		

        // Only the master of an online session pushes the mods to others.
        if (NetworkManager.Online() && NetworkManager.IsMaster())
        {
            NetworkManager.instance.SyncMods();
        }
	}

	public override string GetMutatorName()
	{
		return LocalizedText.GetTextLower(mutatorNameIndex);
	}

	public override string GetMutatorDescription()
	{
		return LocalizedText.GetTextLower(mutatorDescriptionIndex);

	}

	/// <summary>
	/// True only when every active mod is listed in activeMods and no inactive mod is. The game
	/// mode is not compared.
	/// </summary>
	public bool PresetActive()
	{
		foreach(ModManager.Mod m in ModManager.GetModDict().Keys)
		{
			if (ModManager.ModActive(m))
			{
				if (!ContainsMod(m))
				{
					return false;
				}
			}
			else
			{
				if (ContainsMod(m))
				{
					return false;
				}
			}
		}
		return true;
	}

	public bool ContainsMod(ModManager.Mod m)
	{
		foreach(ModManager.Mod mod in activeMods)
		{
			if (mod == m)
			{
				return true;
			}
		}
		return false;
	}

	public override void ActivateAlt()
	{

	}
}
