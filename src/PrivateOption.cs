/*
 * Sets up a private room: leaves Photon offline mode, sets private mode, shows the join-lobby
 * panel and starts hosting.
 */
using Photon;
using UnityEngine;

public class PrivateOption : MenuOption {

    public override void Activate() {
        PhotonNetwork.offlineMode = false;
        NetworkManager.currentMode = NetworkManager.Mode.Private;
        JoinLobbyMenu.DisplayPanel(true);
        NetworkManager.instance.StartHosting(NetworkManager.Status.InitPrivateHost);
    }
}
