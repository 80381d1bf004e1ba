/*
 * Starts online matchmaking unless a level-up is showing. It turns off Photon offline mode, sets
 * matchmaking mode and loads the online lobby.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon;

public class CrapshootOption : MenuOption {

    public override void Activate() {
        if (!ExpMenu.LevellingUp) {
            PhotonNetwork.offlineMode = false;
            NetworkManager.currentMode = NetworkManager.Mode.Matchmaking;
            SceneLoader.LoadOnlineLobby();
        }
    }

}
