/*
 * A neon sign sprite that takes a player's team colour each level and flickers through coroutines.
 * It registers with NeonHandler on Start and listens for level initialization while enabled.
 * DecideColor picks the winner on the win screen, or a random active player otherwise, and
 * SetColor tints the sprite through an HSV preset and adds it to the terrain manager's list. While
 * active, Update restarts the switch-on flicker whenever the sprite is off; Flicker replays it at
 * random, and Deactivate plays a fade that ends with the sprite disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Neon : MonoBehaviour {

    public bool active = false;
    [HideInInspector]
    public SpriteRenderer neon;
    [HideInInspector]
    public int character;
	public float brightness = 1;

    /// <summary>
    /// HSV shift presets indexed by the team ID read in SetColor. There are six entries, so IDs 0
    /// to 5 work and any other ID throws inside SetColor's try block.
    /// </summary>
    public static Vector3[] HSVOptions = new Vector3[] { new Vector3(-0.56f, 1.26f, -0.67f), new Vector3(0.63f, 0.4f, 0.5f), new Vector3(-0.08f, 0f, -0.2f), new Vector3(1.15f, 0.25f, -0.5f), new Vector3(0.03f, 0.4f, 0), new Vector3(1.11f, 0f, -0.5f) };

    void Start() {
        neon = GetComponentInChildren<SpriteRenderer>();
        if (NeonHandler.instance != null) {
            NeonHandler.instance.neon.Add(this);
        }
        // Color.clear zeroes RGB and alpha. SetColor raises alpha back to brightness but keeps
        // these channels as they are.
        neon.color = Color.clear;
    }

    private void OnEnable() {
        EventManager.OnLevelInitialized += DecideColor;
    }

    private void OnDisable() {
        EventManager.OnLevelInitialized -= DecideColor;
    }

    public void DecideColor() {
        if (GameManager.IsOnWinScreen()) {
            foreach (PlayerData player in GameManager.instance.activePlayers) {
                if (player.IsWinner()) {
                    // With teams on, the colour comes from the winning team captain's player
                    // number instead of the winner's own.
                    if (ModManager.TeamsActive()){
                        SetColor(player.GetCaptain().playerNum);
                    } else {
                        SetColor(player.playerNum);
                    }
                    // Only the first winner found sets the colour.
                    break;
                }
            }
        } else if (GameManager.instance.activePlayers.Count > 0) {
            // Next's upper bound is exclusive, so with 3 active players the index is 0, 1 or 2.
            SetColor(GameManager.instance.random.Next(0, GameManager.instance.activePlayers.Count));
        }
    }

    void SetColor(int player) {
        // Any failure, such as a team ID outside HSVOptions, is logged and skipped. An alpha
        // change already made stays in place.
        try {
            neon.color = new Color(neon.color.r, neon.color.g, neon.color.b, brightness);
            character = GameManager.instance.activePlayers[player].GetTeamIDFriendlyFireAgnostic();
            GetComponent<GradientModifier>().SetHsv(HSVOptions[character]);
            TerrainManager.instance.neonList.Add(this);
        } catch (System.Exception e) {
            Debug.Log("Failed to color shipping crate.\n" + e.ToString());
        }
    }

    private void Update() {
        if (active) {
            // Restarts only when the sprite is off, so a running flicker that has the sprite
            // enabled is not cut short.
            if (!neon.enabled) {
                StopAllCoroutines();
                StartCoroutine(ActivateNeon());
            }
        }
    }

    public void Flicker() {
        // Next(0, 20) yields one of 20 values, so an active neon re-flickers with a 1-in-20 chance
        // per call.
        if (GameManager.instance.random.Next(0, 20) == 1 && active) {
            StopAllCoroutines();
            StartCoroutine(ActivateNeon());
        }
    }

    public void Deactivate() {
        // Clearing active first stops Update from restarting ActivateNeon when this fade disables
        // the sprite.
        active = false;
        StopAllCoroutines();
        StartCoroutine(DeactivateNeon());
    }

    /// <summary>
    /// Fades in at a speed of 15 to 24, taking about 0.04 to 0.07 seconds, then waits 0.15 to 0.24
    /// seconds, drops to zero and fades in again. Half the time it then blinks off for 0.05 to 0.14
    /// seconds and fades in once more. The sprite is left enabled.
    /// </summary>
    IEnumerator ActivateNeon() {
        neon.enabled = true;
        float t = 0;
        float speed = GameManager.instance.random.Next(15, 25);
        neon.color = new Color(neon.color.r, neon.color.g, neon.color.b, 0);
        while (t < 1) {
            neon.color = new Color(neon.color.r, neon.color.g, neon.color.b, brightness * t);
            t += Time.deltaTime * speed;
            yield return 0;
        }
        yield return new WaitForSeconds(GameManager.instance.random.Next(15, 25) * 0.01f);
        neon.color = new Color(neon.color.r, neon.color.g, neon.color.b, 0);
        speed = GameManager.instance.random.Next(15, 25);
        t = 0;
        while (t < 1) {
            neon.color = new Color(neon.color.r, neon.color.g, neon.color.b, brightness * t);
            t += Time.deltaTime * speed;
            yield return 0;
        }
        speed = GameManager.instance.random.Next(15, 25);
        if (GameManager.instance.random.NextDouble() > 0.5) {
            yield return new WaitForSeconds(GameManager.instance.random.Next(5, 15) * 0.01f);
            neon.color = new Color(neon.color.r, neon.color.g, neon.color.b, 0);
            yield return new WaitForSeconds(GameManager.instance.random.Next(5, 15) * 0.01f);
            t = 0;
            while (t < 1) {
                neon.color = new Color(neon.color.r, neon.color.g, neon.color.b, brightness * t);
                t += Time.deltaTime * speed;
                yield return 0;
            }
        }
    }

    /// <summary>
    /// Opens with the same flicker as ActivateNeon, but the optional last pass fades out using 1-t,
    /// and the sprite is disabled at the end either way.
    /// </summary>
    IEnumerator DeactivateNeon() {
        neon.enabled = true;
        float t = 0;
        float speed = GameManager.instance.random.Next(15, 25);
        neon.color = new Color(neon.color.r, neon.color.g, neon.color.b, 0);
        while (t < 1) {
            neon.color = new Color(neon.color.r, neon.color.g, neon.color.b, brightness * t);
            t += Time.deltaTime * speed;
            yield return 0;
        }
        yield return new WaitForSeconds(GameManager.instance.random.Next(15, 25) * 0.01f);
        neon.color = new Color(neon.color.r, neon.color.g, neon.color.b, 0);
        speed = GameManager.instance.random.Next(15, 25);
        t = 0;
        while (t < 1) {
            neon.color = new Color(neon.color.r, neon.color.g, neon.color.b, brightness * t);
            t += Time.deltaTime * speed;
            yield return 0;
        }
        speed = GameManager.instance.random.Next(15, 25);
        if (GameManager.instance.random.NextDouble() > 0.5) {
            yield return new WaitForSeconds(GameManager.instance.random.Next(5, 15) * 0.01f);
            neon.color = new Color(neon.color.r, neon.color.g, neon.color.b, 0);
            yield return new WaitForSeconds(GameManager.instance.random.Next(5, 15) * 0.01f);
            t = 0;
            while (t < 1) {
                neon.color = new Color(neon.color.r, neon.color.g, neon.color.b, brightness * (1-t));
                t += Time.deltaTime * speed;
                yield return 0;
            }
        }
        neon.enabled = false;
    }

}
