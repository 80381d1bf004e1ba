/*
 * Menu option that cycles an anti-aliasing level from 0 to 3 and saves it as "antiAliasSetting".
 * Level 0 turns anti-aliasing off in the post-processing profiles of both the main camera and the
 * GUI camera, and levels 1 to 3 pick FXAA presets from fastest to highest quality. Start reads the
 * saved level and applies it, and each Activate advances, saves, applies and relabels.
 */
using UnityEngine;
using TMPro;
using UnityEngine.PostProcessing;

public class AntialiasingOption : MenuOption
{
	public TextMeshProUGUI text;

	[HideInInspector]
	private PostProcessingBehaviour behaviour;
	private PostProcessingBehaviour behaviour2;

	/// <summary>
	/// Localized text column for each level, indexed by antiAliasChoice, so it needs one entry for
	/// each level from 0 to 3.
	/// </summary>
	private int[] options = {19,189,190,191};

	private int antiAliasChoice = 2;

	private void Start()
	{
		behaviour = CameraController.GetCamera().GetComponent<PostProcessingBehaviour>();

		if(GUICameraScript.instance != null)
		{
			behaviour2 = GUICameraScript.instance.cam.GetComponent<PostProcessingBehaviour>();
		}

		antiAliasChoice = SettingsData.GetInt("antiAliasSetting");
		SetAntialiasing();
		SetText();
	}

	public override void Activate()
	{
		antiAliasChoice++;
		
		// Wraps past the last level, so 3 becomes 0.
		if(antiAliasChoice > 3)
		{
			antiAliasChoice = 0;
		}

		SettingsData.Set("antiAliasSetting", antiAliasChoice);
		SetAntialiasing();
		SetText();
	}

	private void SetAntialiasing()
	{
		// Without both camera behaviours nothing is applied, though the choice is still saved and
		// its label updated.
		if(behaviour == null || behaviour2 == null)
			return;
			
		if(antiAliasChoice == 0)
		{
			behaviour.profile.antialiasing.enabled = false;
			behaviour2.profile.antialiasing.enabled = false;

		}
		else
		{
			behaviour.profile.antialiasing.enabled = true;
			behaviour2.profile.antialiasing.enabled = true;

			AntialiasingModel.Settings settings = new AntialiasingModel.Settings();

			settings.method = AntialiasingModel.Method.Fxaa;
			if(antiAliasChoice == 1)
			{
				settings.fxaaSettings.preset = AntialiasingModel.FxaaPreset.ExtremePerformance;
			}
			else if(antiAliasChoice == 2)
			{
				settings.fxaaSettings.preset = AntialiasingModel.FxaaPreset.Default;
			}
			else if(antiAliasChoice == 3)
			{
				settings.fxaaSettings.preset = AntialiasingModel.FxaaPreset.ExtremeQuality;
			}

			behaviour.profile.antialiasing.settings = settings;
			behaviour2.profile.antialiasing.settings = settings;
		}

	}

	private void SetText()
	{
		// Set to text column based on the options
		text.GetComponent<LocalizedText>().SetColumn(options[antiAliasChoice]);
	}

}
