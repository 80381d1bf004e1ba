/*
 * Refreshes up to four lobby name plates every frame from LobbyManager's info list: name,
 * localized status, host crown, ping icon, country flag and, if present, gold room wins. Awake
 * copies each plate's parts from the OnlineScreenName entries into arrays indexed by slot. Empty
 * or disconnected slots are blanked. Flags are loaded from Resources once per country code and
 * cached. The room code shows only in a private-mode room.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class OnlineLobbyScreen : MonoBehaviour {
    public OnlineScreenName[] users;
    public TextMeshPro roomCode;
    /// <summary>
    /// Fixed at four slots, filled from users by matching index.
    /// </summary>
    TextMeshPro[] names = new TextMeshPro[4];
    TextMeshPro[] statuses = new TextMeshPro[4];
    /// <summary>
    /// Every use is guarded by a null check and a length check.
    /// </summary>
    TextMeshPro[] goldRoomWins;
    SpriteRenderer[] crowns = new SpriteRenderer[4];
    SpriteRenderer[] flags = new SpriteRenderer[4];
    SpriteRenderer[] pingIndicators = new SpriteRenderer[4];
    public Sprite[] pingSprites;
    public int[] pingLevels;
    public Dictionary<string, Sprite> flagDict = new Dictionary<string, Sprite>();
    /// <summary>
    /// Maps a LobbyStatus cast to int to a localized text ID. The seven entries cover statuses 0 to
    /// 6.
    /// </summary>
    private int[] localizedLobbyStatus = new int[] { 0, 218, 201, 202, 220, 219, 250 };

    public void Awake() {
        for (int i = 0; i < users.Length; i++) {
            names[i] = users[i].playerName;
            statuses[i] = users[i].status;
            crowns[i] = users[i].crown;
            flags[i] = users[i].flag;
            pingIndicators[i] = users[i].ping;
        }
    }

    void Update() {
        // The code a friend types to join (JoinLobbyMenu.ConnectToRegion): the region's two digits and the room's name.
        roomCode.text = NetworkManager.currentMode == NetworkManager.Mode.Private && PhotonNetwork.inRoom ? NetworkManager.GetRegionCode(PhotonNetwork.CloudRegion) + PhotonNetwork.room.Name : string.Empty;
        if (LobbyManager.instance != null && LobbyManager.instance.infoList != null) {
            for (int i = 0; i < LobbyManager.instance.infoList.Length; i++) {
                if (LobbyManager.instance.infoList[i] == null || i > names.Length || LobbyManager.instance.infoList[i].status == NetworkedClient.LobbyStatus.Disconnected) {
                    names[i].text = string.Empty;
                    statuses[i].text = string.Empty;
                    flags[i].sprite = null;
                    crowns[i].enabled = false;
                    pingIndicators[i].enabled = false;
                    if (goldRoomWins != null && goldRoomWins.Length > i) {
                        goldRoomWins[i].text = string.Empty;
                    }
                } else {
                    names[i].text = LobbyManager.instance.infoList[i].name;
                    // Any status other than Connected tints the name 15% brighter than the
                    // character colour; Connected shows white.
                    if (LobbyManager.instance.infoList[i].status != NetworkedClient.LobbyStatus.Connected) {
                        names[i].color = LobbyManager.instance.infoList[i].character.color * 1.15f;
                    } else {
                        names[i].color = Color.white;
                    }

                    statuses[i].text = LocalizedText.GetText(localizedLobbyStatus[(int)LobbyManager.instance.infoList[i].status]);

                    crowns[i].enabled = LobbyManager.instance.infoList[i].master;

                    pingIndicators[i].enabled = true;
                    pingIndicators[i].sprite = GetPingImage(LobbyManager.instance.infoList[i].ping);

                    // When no flag sprite is found, the slot keeps its previous sprite.
                    Sprite country = GetFlag(LobbyManager.instance.infoList[i].country);
                    if (country) {
                        flags[i].sprite = country;
                    }
                    if (goldRoomWins != null && goldRoomWins.Length > i) {
                        goldRoomWins[i].text = LobbyManager.instance.infoList[i].goldRoomWins.ToString();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The first lookup loads Flags/&lt;code&gt; and caches the result even when it is null, so a
    /// missing flag is searched for in Resources only once.
    /// </summary>
    private Sprite GetFlag(string index) {
        if (flagDict.ContainsKey(index)) {
            return flagDict[index];
        }
        try {
            flagDict.Add(index, Resources.Load("Flags/" + index, typeof(Sprite)) as Sprite);
            return flagDict[index];
        } catch (System.Exception e) {
            Debug.LogError("Failed to load flag. Returning null. " + e.ToString());
            return null;
        }
    }

    /// <summary>
    /// Walks the thresholds from the last down and returns the sprite one past the first level the
    /// ping exceeds, so pingSprites needs one more entry than pingLevels. For example, levels
    /// {50,100,200} with ping 120 give pingSprites[2], and ping 30 gives pingSprites[0].
    /// </summary>
    private Sprite GetPingImage(int ping) {
        for (int i = pingLevels.Length - 1; i >= 0; i--) {
            if (ping > pingLevels[i]) {
                return pingSprites[i + 1];
            }
        }
        return pingSprites[0];
    }
}
