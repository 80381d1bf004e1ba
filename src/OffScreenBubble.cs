/*
 * Shows an edge-of-screen bubble for a player whose tank leaves the camera view in Tankyo-zone
 * levels. While player.data.mine is set, it drains that player's health and kills the player when
 * health runs out. Each frame Update places the spawn point, then either UpdateOffScreenBubble
 * shows the bubble or Vanish hides it and lets the player regenerate again. A per-player render
 * camera and texture draw the tank inside the bubble, whose sprite steps through frames as health
 * falls, flashing and ticking on each change. SpawnBlastParticle plays the team blast at that edge
 * point on death.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OffScreenBubble : MonoBehaviour {

	Player player;
    public Vector2 margin = new Vector2(0.1f, 0.1f);
    public Camera renderCam;
    public MeshRenderer tankRenderer;
    public SpriteRenderer offScreenArrow;
    public Animator anim;
    public Vector3 hidePos;
    public Sprite[] bubbleFrames;
    public RenderTexture[] textures;
    public Material[] materials;
	[HideInInspector]
	public bool isActive = false;
    public GameObject[] blastZoneBlast;
    public AnimationCurve flashCurve;

    public Transform blastZoneSpawn;
    /// <summary>
    /// Starts at -1 so the first visible update always counts as a frame change and flashes.
    /// </summary>
    private int frame = -1;

    private void Start() {
        // Must sit under a Player object, and it registers itself back on that player.
        player = transform.parent.GetComponent<Player>();
        player.offScreenBubble = this;
        renderCam.enabled = false;
        StartCoroutine(Initialize());
    }

    private void Update() {
        if (GameManager.currentPlaylist != null && GameManager.currentPlaylist.GetCurrentLevel().IsInZone(Map.Zone.Tankyo)) {
            UpdateBlastZonePosition();
		}

		if (!player.dead && !GUIManager.instance.displayingScoreboard) {
			UpdateOffScreenBubble();
		} else {
			Vanish();
		}
	}

    private IEnumerator Initialize() {
		// Waits until player data and character are assigned before reading the colour and player
		// number.
		while (!player.data || !player.data.character) {
			yield return null;
		}
        offScreenArrow.color = player.data.character.color;
        // Only player numbers 0 to 3 get their own texture and material; any other number keeps
        // the assigned ones.
        if (player.data.playerNum >= 0 && player.data.playerNum < 4) {
            renderCam.targetTexture = textures[player.data.playerNum];
            tankRenderer.material = materials[player.data.playerNum];
        }
	}

    public void SpawnBlastParticle() {
        Debug.Log("Spawning blast particle.");
        // The blast prefab is chosen by team ID, so blastZoneBlast needs an entry for every team
        // ID in use.
        GameObject newBlast = Instantiate(blastZoneBlast[player.data.GetTeamIDFriendlyFireAgnostic()], blastZoneSpawn.position, blastZoneSpawn.rotation);
        if (ModManager.ModActive(ModManager.Mod.Australia)) {
            // Australia mod mirrors the point through the camera centre as 2*cam - pos. For
            // example, x=5 with the camera at 1 gives 5-(5-1)*2 = -3.
            newBlast.transform.position = new Vector3(
            newBlast.transform.position.x - (newBlast.transform.position.x - CameraController.GetCamera().transform.position.x) * 2,
            newBlast.transform.position.y - (newBlast.transform.position.y - CameraController.GetCamera().transform.position.y) * 2,
            newBlast.transform.position.z);
        }
        // The blast is destroyed after 5 seconds, and the bubble animation is switched off.
        Destroy(newBlast, 5);
        newBlast.transform.right = blastZoneSpawn.transform.up;
        anim.SetBool("enabled", false);
    }

    public void UpdateBlastZonePosition() {
        Camera cam = CameraController.GetCamera();
        // Shifts the tank's position one unit toward the world origin on each axis before
        // projecting; Mathf.Sign treats 0 as positive.
        Vector2 screenPos = (Vector2)cam.WorldToScreenPoint(transform.position + new Vector3(Mathf.Sign(transform.position.x), Mathf.Sign(transform.position.y), 0) * -1);
        float marginToPixelsX = Screen.width * margin.x;
        float marginToPixelsY = Screen.height * margin.y;
        // Clamps to the inset screen rectangle. With a margin of 0.1 on a 1920-wide screen, x
        // stays within 192 to 1728.
        float x = Mathf.Clamp(screenPos.x, marginToPixelsX, Screen.width - marginToPixelsX);
        float y = Mathf.Clamp(screenPos.y, marginToPixelsY, Screen.height - marginToPixelsY);
        // Z is the depth in front of the camera for ScreenToWorldPoint. A camera at z=-10 gives
        // 10-5 = 5 units ahead.
        Vector3 screenPoint = new Vector3(x, y, -CameraController.GetCamera().transform.position.z - 5);
        Vector3 worldPos = CameraController.GetCamera().ScreenToWorldPoint(screenPoint);
        if (ModManager.ModActive(ModManager.Mod.Australia)) {
            blastZoneSpawn.position = new Vector3(
            worldPos.x - (worldPos.x - CameraController.GetCamera().transform.position.x) * 2,
            worldPos.y - (worldPos.y - CameraController.GetCamera().transform.position.y) * 2,
            worldPos.z);
        } else {
            blastZoneSpawn.position = worldPos;
        }
        Vector2 signs = new Vector2(Mathf.Sign(screenPoint.x - Screen.width / 2), Mathf.Sign(screenPoint.y - Screen.height / 2));
        // Only the distance beyond 45% of the screen size from the centre, per axis, feeds the
        // angle. For example, with margin 0.02 on a 1000-wide screen, x clamped at 980 is 480 from
        // the centre, 30 past 450. If y adds nothing, the angle is 0, pointing along +x.
        float rot_z = Mathf.Atan2(
            Mathf.Max(0, Mathf.Abs(screenPoint.y - Screen.height / 2) - (Screen.height * 0.45f)) * signs.y,
            Mathf.Max(0, Mathf.Abs(screenPoint.x - Screen.width / 2) - (Screen.width * 0.45f)) * signs.x
            ) * Mathf.Rad2Deg;

        blastZoneSpawn.rotation = Quaternion.Euler(0f, 0f, rot_z);
    }

	void UpdateOffScreenBubble() {
        if (CameraController.GetCamera() != null) {
            Vector2 screenPos = (Vector2)CameraController.GetCamera().WorldToScreenPoint(transform.position + new Vector3(Mathf.Sign(transform.position.x), Mathf.Sign(transform.position.y), 0) * -1);
            // The bubble shows only in a Tankyo level, while the game is playing and the offset
            // point lies outside the screen; any other case calls Vanish.
            if (GameManager.currentPlaylist != null && GameManager.currentPlaylist.GetCurrentLevel().IsInZone(Map.Zone.Tankyo) && (screenPos.x < 0 || screenPos.x > Screen.width || screenPos.y < 0 || screenPos.y > Screen.height) && GameManager.instance.GamePlaying()) {
                isActive = true;
                if (!renderCam.enabled) {
                    ShowOffScreenArrow();
                }
                offScreenArrow.transform.position = blastZoneSpawn.transform.position;
                offScreenArrow.transform.rotation = blastZoneSpawn.transform.rotation;
                if (ModManager.ModActive(ModManager.Mod.Australia)) {
                    // Australia mod flips the tank drawing to match the mirrored bubble.
                    tankRenderer.transform.up = -transform.up;
                } else {
                    tankRenderer.transform.up = transform.up;
                }
                // Drains a third of a health point per second, so a player at 1 health dies after
                // about 3 seconds. Regeneration is off meanwhile.
                float offScreenMod = Time.deltaTime / 3f;
                if (player.data && player.data.mine) {
                    player.SetCanRegenerate(false);
                    player.LoseHealth(offScreenMod, -1, false);
                    if (player.health <= 0) {
                        // The sound and blast play only when Die returns true.
                        if (player.Die(Player.ReasonForDeath.TooLongOffscreen)) {
                            FMODUnity.RuntimeManager.PlayOneShot("event:/BlastZone", MusicManager.instance.normalizeSoundPosition(transform.position));
                            SpawnBlastParticle();
                        }
                    }
                }
                // The frame grows as health falls. With 8 frames and health 0.5, round(0.5*8)-1 =
                // 3. The clamp keeps the result between 0 and Length-1.
                int offScreenFrame = Mathf.Clamp(Mathf.RoundToInt((1 - player.health) * bubbleFrames.Length) - 1, 0, bubbleFrames.Length - 1);
                if (offScreenFrame != frame) {
                    frame = offScreenFrame;
                    StopCoroutine(Flash());
                    StartCoroutine(Flash());
                    // Ticks on even, nonzero frames and passes frame/7 to the sound. For example,
                    // frame 4 sends about 0.57.
                    if (offScreenFrame != 0 && offScreenFrame % 2 == 0) {
                        var instance = FMODUnity.RuntimeManager.CreateInstance("event:/OffScreen_Tick");
                        FMOD.Studio.ParameterInstance param;
                        instance.getParameter("offScreenCountdownMod", out param);
                        param.setValue((float)offScreenFrame / 7f);
                        instance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
                        instance.start();
                        instance.release();
                    }
                    offScreenArrow.sprite = bubbleFrames[frame];
                }
            }
            else {
                Vanish();
            }
        }
    }

    private void Vanish() {
        isActive = false;
        HideOffscreenArrow();
        // Records where the arrow was when hidden.
        hidePos = offScreenArrow.transform.position;
        offScreenArrow.transform.position = hidePos;
        player.SetCanRegenerate(true);
    }

	/// <summary>
	/// Brightens the arrow toward 1.4 times the character colour along flashCurve for about 0.1
	/// seconds, then restores the plain colour.
	/// </summary>
	private IEnumerator Flash() {
		float t = 0;
		while (t < 1) {
			t += Time.deltaTime * 10f;
			offScreenArrow.color = Color.Lerp(player.data.character.color, player.data.character.color * 1.4f, flashCurve.Evaluate(t));
			yield return null;
		}
		offScreenArrow.color = player.data.character.color;
	}

	void HideOffscreenArrow() {
		anim.SetBool("enabled", false);
		renderCam.enabled = false;
	}

	void ShowOffScreenArrow() {
		anim.SetBool("enabled", true);
		renderCam.enabled = true;
    }
}
