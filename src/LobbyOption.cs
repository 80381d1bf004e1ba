/*
 * Pause-menu option that unpauses and sends the player back to the place their session came from:
 * the title, target mode, the online lobby or the local lobby. While it has not been activated,
 * Update picks its label column from the same conditions each frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using Photon;

public class LobbyOption : MenuOption {

    public TextMeshProUGUI text;
    public LocalizedText localizedText;
    bool activated;
    
    public override void Activate() {
        GameManager.instance.TogglePause();
        string name = SceneManager.GetActiveScene().name;        
        if (GameManager.IsInTutorial() || GameManager.IsInCredits()) {
            GameManager.instance.ReturnToTitle();
        }else if (GameManager.IsTargetMode()) {
            GameManager.instance.ReturnToBreakTheTargets();
        }else if(NetworkManager.Online()) {
            
            // Matchmaking drops random players before returning to the online lobby. In a private
            // room only the master returns there; other players go to the title.
            if (NetworkManager.currentMode == NetworkManager.Mode.Matchmaking) {
                NetworkManager.DropOutRandos();
                GameManager.instance.ReturnToOnlineLobby();
            }   
            else if (NetworkManager.currentMode == NetworkManager.Mode.Private) {
                if(NetworkManager.IsMaster())
                    GameManager.instance.ReturnToOnlineLobby();
                else
                    GameManager.instance.ReturnToTitle();
            }
        }
        else {
            GameManager.instance.ReturnToLobby();
        }

        // Freezes the label, so Update stops switching columns once routing has started.
        activated = true;
    }

    protected override void Update() {
        base.Update();

        if (text && !activated) {
            // Tutorial, target mode and credits share column 213, just as they share the
            // non-network branches in Activate.
            if (GameManager.IsInTutorial() || GameManager.IsTargetMode() || GameManager.IsInCredits()) {
                localizedText.SetColumn(213);
            } else {
                // Online matchmaking players and non-master clients get column 244; every other
                // player, offline or private-room master, gets 242.
                if (NetworkManager.Online() && (NetworkManager.currentMode == NetworkManager.Mode.Matchmaking || !PhotonNetwork.isMasterClient)) {
                    localizedText.SetColumn(244);
                } else
                    localizedText.SetColumn(242);
            }
        }
    }

}
