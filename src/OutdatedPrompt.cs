/*
 * Each frame, shows its object only when outdated clients are banned and the GameSparks-reported
 * version is non-null and differs from Application.version.
 */
using GameSparks.Core;
using UnityEngine;

public class OutdatedPrompt : MonoBehaviour {

    public GameObject obj;

    void Start() {
    }
    // Update is called once per frame
    void Update() {
        string queryVer = GameSparksManager.instance.version;
        bool cond = queryVer != null && queryVer != Application.version;
        obj.SetActive(cond && NetworkManager.banOutdatedClients);
    }
}
