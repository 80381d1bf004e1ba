/*
 * Slides a lobby screen in while a crapshoot-lobby player is in a room and out otherwise. Outside
 * that lobby it stays at its starting local position.
 */
using UnityEngine;

public class OnlineLobbyPhysicalScreen : MonoBehaviour {
    private Vector3 showPos;
    public Vector3 hiddenPos;
    // Start is called before the first frame update
    void Start() {
        // The scene position becomes the shown position, so hiddenPos has to be set in the
        // inspector.
        showPos = transform.localPosition;
        if (NetworkManager.InCrapshootLobby()) {
            transform.localPosition = hiddenPos;
        } else {
            transform.localPosition = showPos;
        }
    }

    // Update is called once per frame
    void Update() {
        if (NetworkManager.InCrapshootLobby()) {
            if (PhotonNetwork.inRoom) {
                // Uses unscaled time, so it moves even when the time scale is zero. Each frame
                // covers 5*dt of the remaining distance going in, about 1/12 at 60 fps, and 2*dt
                // going out.
                transform.localPosition = Vector3.Lerp(transform.localPosition, showPos, Time.unscaledDeltaTime * 5);
            } else {
                transform.localPosition = Vector3.Lerp(transform.localPosition, hiddenPos, Time.unscaledDeltaTime * 2);
            }
        }
    }
}
