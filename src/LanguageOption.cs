using UnityEngine;
using TMPro;

/// <summary>
/// Menu entry that steps to the next language, keeps it, and shows every text in it.
/// </summary>
public class LanguageOption : MenuOption
{
	public TextMeshProUGUI text;

	/// <summary>
	/// The text column that holds each language's name in that language's slot.
	/// </summary>
	public int languageNameIndex;

	private void Start()
	{
		SetText();
	}

	public override void Activate()
	{
		LocalizedText.CycleLanguage();
		SettingsData.Set("languageSetting", LocalizedText.currentLanguageIndex);

		// Texts shown now take the new language; the others refresh when they are enabled.
		foreach (LocalizedText t in FindObjectsOfType<LocalizedText>())
		{
			t.RefreshText();
		}
	}

	private void SetText()
	{
		text.GetComponent<LocalizedText>().SetColumn(languageNameIndex);
	}
}
