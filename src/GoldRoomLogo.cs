/*
 * Each frame, shows at most one of two objects from network state: the watching object for gold
 * room spectators, the playing object for gold room players.
 */
using UnityEngine;

public class GoldRoomLogo : MonoBehaviour
{
    public GameObject watchingObject;
    public GameObject playingObject;

    // Update is called once per frame
    void Update()
    {
        if(NetworkManager.inGoldRoom)
        {
            if (NetworkManager.isSpectator)
            {
                watchingObject.SetActive(true);
                playingObject.SetActive(false);
            }
            else
            {
                watchingObject.SetActive(false);
                playingObject.SetActive(true);
            }
        }
        else
        {
            // Outside the gold room both are hidden.
            watchingObject.SetActive(false);
            playingObject.SetActive(false);
        }
    }
}
