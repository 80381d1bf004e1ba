/*
 * Singleton that Neons register with on Start. It lets every registered neon be recoloured when a
 * door opens, or flickered on an explosion. Flickering happens only outside the crapshoot lobby,
 * and only when there is no main menu or its behind-the-door object is active.
 */
using System.Collections.Generic;
using UnityEngine;

public class NeonHandler : MonoBehaviour {

	public static NeonHandler instance;

    [HideInInspector]
    public List<Neon> neon;

    void Awake() {
        instance = this;
        // Awake creates the list, so Neons can add themselves in their Start, which runs after
        // Awake.
        neon = new List<Neon>();
    }

    public void OnDoorOpenDecideColor() {
        foreach (Neon neon in neon) {
            neon.DecideColor();
        }
    }

    public void Explode() {
        if (!NetworkManager.InCrapshootLobby() && (MainMenuManager.instance == null || MainMenuManager.instance.behindTheDoor.activeSelf)) {
            foreach (Neon neon in neon) {
                neon.Flicker();
            }
        }
    }
}
