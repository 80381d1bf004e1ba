using UnityEngine;

/// <summary>
/// Floating shipping crate painted in one player's team colour (like a Neon sign). When that
/// player's tank is destroyed it sinks out of sight.
/// </summary>
public class ShippingCrate : MonoBehaviour {

    [HideInInspector]
    public int character = -1;
    public float sinkSpeed = 2;
    public float sinkDepth = 8;

    bool sinking;
    float sunk;

    void Start() {
        if (CrateHandler.instance != null) {
            CrateHandler.instance.crates.Add(this);
        }
    }

    private void OnEnable() {
        EventManager.OnLevelInitialized += DecideColor;
    }

    private void OnDisable() {
        EventManager.OnLevelInitialized -= DecideColor;
    }

    private void OnDestroy() {
        if (CrateHandler.instance != null) {
            CrateHandler.instance.crates.Remove(this);
        }
    }

    /// <summary>
    /// On the win screen every crate takes the winner's colour (the captain's with teams);
    /// otherwise each crate takes a random active player's.
    /// </summary>
    public void DecideColor() {
        if (GameManager.IsOnWinScreen()) {
            foreach (PlayerData player in GameManager.instance.activePlayers) {
                if (player.IsWinner()) {
                    if (ModManager.TeamsActive()) {
                        SetColor(player.GetCaptain().playerNum);
                    } else {
                        SetColor(player.playerNum);
                    }
                    break;
                }
            }
        } else if (GameManager.instance.activePlayers.Count > 0) {
            SetColor(GameManager.instance.random.Next(0, GameManager.instance.activePlayers.Count));
        }
    }

    void SetColor(int player) {
        // A bad index or a missing GradientModifier is logged and the crate keeps its colour.
        try {
            character = GameManager.instance.activePlayers[player].GetTeamIDFriendlyFireAgnostic();
            GetComponent<GradientModifier>().SetHsv(Neon.HSVOptions[character]);
        } catch (System.Exception e) {
            Debug.Log("Failed to color shipping crate.\n" + e.ToString());
        }
    }

    /// <summary>
    /// Starts the crate sinking; it is switched off once it is sinkDepth below where it was.
    /// </summary>
    public void Sink() {
        sinking = true;
    }

    void Update() {
        if (sinking) {
            float step = sinkSpeed * Time.deltaTime;
            transform.position += Vector3.down * step;
            sunk += step;
            if (sunk >= sinkDepth) {
                sinking = false;
                gameObject.SetActive(false);
            }
        }
    }
}
