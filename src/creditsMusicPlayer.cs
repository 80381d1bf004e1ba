using UnityEngine;

public class creditsMusicPlayer : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // Starts the credit theme once, when this object starts.
        MusicManager.instance.loadSong("event:/Credit_Theme", false, 0, false);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
