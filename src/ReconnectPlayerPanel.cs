/*
 * Runs a panel under the pause menu that waits for disconnected players to drop back in.
 * Initialize builds a portrait for each occupied player slot and picks a disconnected player as
 * the target. Each frame the panel clears controllers held by disconnected players, moves the
 * target on when needed, and refreshes the prompt text. It also greys out disconnected portraits
 * and gives the first free controller that presses DropIn to the target. When no slot holds a
 * disconnected player, it unpauses through the parent PauseMenu.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TANKS;

public class ReconnectPlayerPanel : MonoBehaviour
{
	public GameObject[] playerIcons;

	public ScoreIcon[] portraits;

	public TextMeshProUGUI dropInText;

	private PlayerData currentTarget;

	private PauseMenu pauseMenu;

	public InputPrompt inputPrompt;

	private void Awake()
	{
		pauseMenu = GetComponentInParent<PauseMenu>();
		// Any portraits set in the Inspector are replaced by an empty array with one entry per
		// icon slot, which Initialize fills.
		portraits = new ScoreIcon[playerIcons.Length];
	}

	private void Start()
	{
		Initialize();
	}

	private void Update()
	{
		UpdateTarget();
		UpdateText();
		UpdatePortraits();
		HandleInput();
	}

	public void Initialize()
	{
		for (int i = 0; i < playerIcons.Length; i++)
		{
			playerIcons[i].GetComponent<Image>().enabled = false;
			// Removes the slot's existing children before the new score icon is added.
			foreach (Transform item in playerIcons[i].transform)
			{
				Object.Destroy(item.gameObject);
			}
			PlayerData player = GameManager.instance.GetPlayer(i);
			if ((bool)player)
			{
				playerIcons[i].SetActive(true);
				Character character = player.character;
				Debug.Log("Setting portrait " + i + " to data " + player.playerNum + " with character: " + player.character.characterName);
				GameObject gameObject = Object.Instantiate(character.scoreIcon);
				gameObject.GetComponent<Image>().color = character.color;
				gameObject.transform.SetParent(playerIcons[i].transform, false);
				portraits[i] = gameObject.GetComponent<ScoreIcon>();
				// When several players are disconnected, the highest slot wins, because later
				// iterations overwrite the target.
				if (!player.Connected())
				{
					currentTarget = player;
				}
			}
			else
			{
				playerIcons[i].SetActive(false);
			}
		}
	}

	private void UpdateTarget()
	{
		foreach (PlayerData activePlayer in GameManager.instance.activePlayers)
		{
			// A disconnected player keeps no controller reference while it waits to be reclaimed.
			if (!activePlayer.Connected() && activePlayer.controller != null)
			{
				activePlayer.controller = null;
			}
		}
		// The target stays while it is still disconnected; otherwise the lowest disconnected slot
		// becomes the new target.
		if ((bool)currentTarget && !currentTarget.Connected())
		{
			return;
		}
		for (int i = 0; i < playerIcons.Length; i++)
		{
			PlayerData player = GameManager.instance.GetPlayer(i);
			if ((bool)player && !player.Connected())
			{
				currentTarget = player;
				return;
			}
		}
		// Reached only when every slot is either empty or connected.
		pauseMenu.Unpause();
	}

	private void UpdateText()
	{
		if ((bool)currentTarget)
		{
			// Shows a 1-based player number, so playerNum 0 appears as "(1)".
			dropInText.text = LocalizedText.GetText(359, false) + " (" + (currentTarget.playerNum + 1) + ")";
			inputPrompt.gameObject.SetActive(true);
		}
	}

	private void UpdatePortraits()
	{
		for (int i = 0; i < playerIcons.Length; i++)
		{
			PlayerData player = GameManager.instance.GetPlayer(i);
			if ((bool)player && portraits[i] != null)
			{
				if (!player.Connected())
				{
					// A disconnected player shows as a black silhouette on grey, and a connected
					// one in normal colours on its player colour.
					portraits[i].portrait.color = new Color(0f, 0f, 0f, 1f);
					portraits[i].background.color = new Color(0.5f, 0.5f, 0.5f, 1f);
				}
				else
				{
					portraits[i].portrait.color = new Color(1f, 1f, 1f, 1f);
					portraits[i].background.color = player.GetColor();
				}
			}
		}
	}

	private void HandleInput()
	{
		foreach (Rewired.Player item in ReInput.players.Players)
		{
			// Only the first free controller that pressed DropIn this frame is assigned; the loop
			// then stops.
			if (!GameManager.ControllerInUse(item, false) && item.GetButtonDown("DropIn") && (bool)currentTarget)
			{
				currentTarget.controller = item;
				currentTarget.ResetConnectionState();
				break;
			}
		}
	}
}
