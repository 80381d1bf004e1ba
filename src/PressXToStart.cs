/*
 * Keeps a TextMeshPro label showing the localized start prompt, with its '#' placeholder replaced
 * by a button glyph or key that matches the controller type. A loop refreshes the controller type
 * and then the text once a second. Start launches that loop after a one-second delay, while
 * OnEnable restarts it immediately.
 */
using System.Collections;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class PressXToStart : MonoBehaviour
{
	private TextMeshProUGUI text;

	private InputPrompt.ControllerType currentController;

	private bool dropInPrompt;

	private bool japan;

	private void Start()
	{
		text = GetComponent<TextMeshProUGUI>();
		StartCoroutine(UpdateTextWait());
	}

	private void OnEnable()
	{
		// Stops any running loop first so that enabling the object again does not leave two
		// refresh loops running.
		StopAllCoroutines();
		StartCoroutine(UpdateText());
	}

	private IEnumerator UpdateTextWait()
	{
		yield return new WaitForSeconds(1f);
		StartCoroutine(UpdateText());
	}

	private IEnumerator UpdateText()
	{
		while (true)
		{
			UpdateControllerType();
			SetText();
			yield return new WaitForSeconds(1f);
		}
	}

	private void SetText()
	{
		try
		{
			if (currentController == InputPrompt.ControllerType.Playstation)
			{
				// On PlayStation, the japan flag chooses the circle glyph instead of the cross.
				if (japan)
				{
					text.text = LocalizedText.GetText(5, false).Replace("#", "<sprite name=\"PS4O\">");
				}
				else
				{
					text.text = LocalizedText.GetText(5, false).Replace("#", "<sprite name=\"PS4X\">");
				}
			}
			else if (currentController == InputPrompt.ControllerType.Switch)
			{
				text.text = LocalizedText.GetText(5, false).Replace("#", "<sprite name=\"XboxA\">");
			}
			else
			{
				text.text = LocalizedText.GetText(5, false).Replace("#", "Z");
			}
		}
		catch
		{
		}
	}

	public void UpdateControllerType()
	{
		// With no PromptManager the keyboard prompt is used; otherwise dropInPrompt chooses
		// between the current type and the active type.
		if (PromptManager.instance == null)
		{
			currentController = InputPrompt.ControllerType.Keyboard;
		}
		else if (!dropInPrompt)
		{
			currentController = PromptManager.instance.GetActiveType();
		}
		else
		{
			currentController = PromptManager.instance.GetCurrentType();
		}
	}
}
