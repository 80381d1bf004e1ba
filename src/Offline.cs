/*
 * Disconnects Photon on load and switches it to offline mode.
 */
using UnityEngine;

public class Offline : MonoBehaviour
{
    void Awake()
    {
        PhotonNetwork.Disconnect();
        PhotonNetwork.offlineMode = true;
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
