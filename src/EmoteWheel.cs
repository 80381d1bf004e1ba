/*
 * Shows a radial emote menu for a locally owned player and sends the chosen emote. Update checks
 * ownership each frame and calls TestEmote, which starts the Emote coroutine on an emote press
 * while no menu is open. Emote waits through a short hold and places the wheel at GetAnchorPos.
 * While the button is held it maps the stick to one of eight slices. On release it sends SayEmote,
 * over Photon when online or directly otherwise, then plays a collapse animation. decidingEmote
 * blocks a second start and is read through EmoteMenuActive.
 */
using System.Collections;
using System.Collections.Generic;
using TANKS;
using UnityEngine;

public class EmoteWheel : MonoBehaviour
{
	private Coroutine emoteCoroutine;
	public PlayerData data;
	public bool decidingEmote;
	public GameObject radialMenu;
	public float bloopAmount;
	public float playerOffset;
	public float multipleWheelSpacing;
	public float zPos;
	public float screenSpaceVerticalOffset;
	/// <summary>
	/// Number of fixed steps of stick history kept; the choice is read from the oldest sample, so
	/// larger values add selection lag.
	/// </summary>
	public int inputDelayFrames;
	public SpriteRenderer[] radialMenuSlices;
	public SpriteRenderer[] radialMenuEmotes;

	private void Start()
	{
	}

	private void Update()
	{
		// The wheel only serves a local owner; if its PlayerData is gone or belongs to another
		// client, the wheel destroys itself.
		if(!data || !data.mine)
        {
			Destroy(gameObject);
			return;
        }

		// Offline the wheel needs a spawned tank; online it also runs while the player has no
		// tank.
		if (data && data.controls != null && (NetworkManager.Online() || data.player))
		{
			TestEmote();
			if (data && data.character)
			{
				name = "EmoteWheel " + data.character.characterName;
			}
		}
	}

	private void TestEmote()
	{
		if (data.controls.EmotePressed() && !decidingEmote)
		{
			// Stopping the old run is harmless to visuals because Emote resets every slice at its
			// start.
			if (emoteCoroutine != null)
			{
				StopCoroutine(emoteCoroutine);
			}
			emoteCoroutine = StartCoroutine(Emote());
		}
	}

	private void EndDecidingEmote()
	{
		if (decidingEmote)
		{
			decidingEmote = false;
		}
	}

	public bool EmoteMenuActive()
	{
		return decidingEmote;
	}

	/// <summary>
	/// Above the tank when one exists, otherwise a screen point where the wheels of several local
	/// players sit side by side. Example: three local players give half = 1, so indices 0, 1 and 2
	/// are offset by -1, 0 and +1 times multipleWheelSpacing.
	/// </summary>
	public Vector3 GetAnchorPos()
	{
		Vector3 v = Vector3.zero;

		if (data.player)
		{
			v = data.player.transform.position + data.player.transform.up * playerOffset;
		}
		else
		{
			var localPlayers = NetworkManager.GetLocalPlayers();
			float half = (localPlayers.Count - 1) * 0.5f;
			v = CameraController.GetCamera().ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height * screenSpaceVerticalOffset, 2f));
			for (int i = 0; i < localPlayers.Count; i++)
			{
				if(localPlayers[i] == data && !i.Equals(half))
                {
					v += Vector3.right * (i - half) * multipleWheelSpacing;
				}
			}
		}

		v.Set(v.x, v.y, zPos);
		return v;
	}

	private IEnumerator Emote()
	{
		radialMenu.SetActive(false);

		Color inactiveColor = new Color(0, 0, 0, 0.4f);
		Color activeColor = new Color(1, 1, 1, 0.6f);

		Vector3 scale = new Vector3(0.48f, 0.48f, 0.48f);
        for (int i = 0; i < radialMenuSlices.Length; i++)
        {
            // Slice i is turned 45·i degrees counterclockwise, matching the choice numbers below:
            // 0 up, 2 left, 4 down, 6 right, odd numbers the diagonals.
            radialMenuSlices[i].transform.localEulerAngles = new Vector3(0, 0, 45 * i);
			radialMenuEmotes[i].transform.localScale = Vector3.zero;
            radialMenuSlices[i].color = inactiveColor;
        }

        float t = 0;
		// The menu appears only after 0.2 s of holding; releasing sooner ends the coroutine with
		// no emote sent and decidingEmote still false.
		while (t < 0.2f)
		{
			if(!data.controls.EmoteHeld())
            {
				yield break;
            }

			t += Time.fixedUnscaledDeltaTime;
			yield return new WaitForFixedUpdate();
		}

		radialMenu.SetActive(true);
		decidingEmote = true;

		int oldChoice = -1;
		int choice = -1;
		Vector3 initPos = GetAnchorPos();
		Vector3 currentOffset = Vector3.zero;
		transform.position = initPos;
		// If the tank existed when the menu opened and is later destroyed, the anchor stops being
		// refreshed and the wheel stays where it was.
		bool playerAlive = data.player;
		List<Vector2> inputList = new List<Vector2>();

		while (data.controls.EmoteHeld())
		{
			if (!playerAlive || data.player)
			{
				initPos = GetAnchorPos();
			}

			float x = data.controls.GetHorizontalAxis();
			float y = data.controls.GetVerticalAxis();
			Vector3 input = new Vector3(x, y, 0);
			currentOffset = Vector3.Lerp(currentOffset, transform.InverseTransformDirection(input.normalized) * bloopAmount, Time.fixedUnscaledDeltaTime * 4);
			transform.position = initPos + currentOffset;
			transform.rotation = Quaternion.identity;

			inputList.Add(new Vector2(x, y));
			// At least one sample is always kept, so inputDelayFrames of 0 or 1 uses the current
			// input; with 3, inputList[0] is the sample from two steps earlier.
			while (inputList.Count > inputDelayFrames && inputList.Count > 1)
			{
				inputList.RemoveAt(0);
			}

			// Thresholds of 0.5 on each axis split the stick into eight sectors; inside the dead
			// zone choice keeps its previous value, so a picked slice stays picked.
			Vector2 moveVector = inputList[0];
			if (moveVector.x < -0.5f)
			{
				if (moveVector.y > 0.5f)
					choice = 1;
				else if (moveVector.y < -0.5f)
					choice = 3;
				else
					choice = 2;
			}
			else if (moveVector.x > 0.5f)
			{
				if (moveVector.y > 0.5f)
					choice = 7;
				else if (moveVector.y < -0.5f)
					choice = 5;
				else
					choice = 6;
			}
			else if (moveVector.y > 0.5f)
			{
				choice = 0;
			}
			else if (moveVector.y < -0.5f)
			{
				choice = 4;
			}

			if (choice != oldChoice)
			{
				FMODUnity.RuntimeManager.PlayOneShot("event:/UI_ChatWheel", MusicManager.instance.normalizeSoundPosition(transform.position));
				oldChoice = choice;
			}

			for (int i = 0; i < radialMenuSlices.Length; i++)
			{
				if (i == choice)
				{
					radialMenuSlices[i].color = Color.Lerp(radialMenuSlices[i].color, activeColor, Time.fixedUnscaledDeltaTime * 10);
					radialMenuEmotes[i].transform.localScale = Vector3.Lerp(radialMenuEmotes[i].transform.localScale, scale * 1.35f, Time.fixedUnscaledDeltaTime * 10);
				}
				else
				{
					radialMenuSlices[i].color = inactiveColor;
					radialMenuEmotes[i].transform.localScale = Vector3.Lerp(radialMenuEmotes[i].transform.localScale, scale, Time.fixedUnscaledDeltaTime * 10);
				}
			}

			yield return new WaitForFixedUpdate();
		}

		EndDecidingEmote();

		// SayEmote receives -1 when no slice was ever picked.
		if (NetworkManager.Online())
		{
			data.photonView.RPC("SayEmote", PhotonTargets.All, choice);
		}
		else
		{
			data.SayEmote(choice);
		}

		if (choice == -1)
		{
			radialMenu.SetActive(false);
			yield break;
		}

		radialMenuEmotes[choice].transform.localScale = scale * 1.35f;

		t = 0;
		while (t < 1f)
		{
			transform.rotation = Quaternion.identity;
			for (int i = 0; i < radialMenuSlices.Length; i++)
			{
				if (i == choice)
				{
					radialMenuSlices[i].color = Color.Lerp(radialMenuSlices[i].color, Color.white, Time.fixedUnscaledDeltaTime * 10);
				}
				else
				{
					// Unlike the other lerps this one uses elapsed time, so the unchosen icons
					// reach zero scale within the first 0.25 s.
					radialMenuEmotes[i].transform.localScale = Vector3.Lerp(scale, Vector3.zero, t * 4);
					radialMenuSlices[i].color = Color.Lerp(radialMenuSlices[i].color, Color.clear, Time.fixedUnscaledDeltaTime * 10);
					radialMenuSlices[i].transform.localRotation = Quaternion.Lerp(radialMenuSlices[i].transform.localRotation, radialMenuSlices[choice].transform.localRotation, Time.fixedUnscaledDeltaTime * 10);
				}
			}

			t += Time.fixedUnscaledDeltaTime;
			yield return new WaitForFixedUpdate();
		}

		for (int i = 0; i < radialMenuSlices.Length; i++)
		{
			if (i == choice)
			{
				radialMenuSlices[i].color = Color.white;
			}
			else
			{
				radialMenuEmotes[i].transform.localScale = Vector3.zero;
				radialMenuSlices[i].color = Color.clear;
			}
		}

		t = 0;
		while (t < 0.2f)
		{
			t += Time.fixedUnscaledDeltaTime;
			transform.rotation = Quaternion.identity;
			yield return new WaitForFixedUpdate();
		}

		radialMenu.SetActive(false);
	}
}
