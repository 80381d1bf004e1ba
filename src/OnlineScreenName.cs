/*
 * Holds one lobby slot's name, status, crown, flag and ping renderers, which OnlineLobbyScreen
 * copies out in Awake.
 */
using UnityEngine;
using TMPro;

public class OnlineScreenName : MonoBehaviour {
    public TextMeshPro playerName;
    public TextMeshPro status;
    public SpriteRenderer crown;
    public SpriteRenderer flag;
    public SpriteRenderer ping;
}
