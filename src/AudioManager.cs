/*
 * Keeps a scene-wide reference to itself and plays sounds in two ways: by index into clipPaths
 * through FMOD, or by passing a clip to the AudioSource fetched in Start. Each play call also logs
 * a message.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour {
    public static AudioManager instance;

    AudioSource source;
    // array of sounds that can be played by sequencers
    public AudioClip[] clips;
    public string[] clipPaths;

    void Awake()
    {
        // Each Awake overwrites the reference, so the last one to wake wins.
        instance = this;
    }

    // Use this for initialization
    void Start () {
        source = GetComponent<AudioSource>();
	}

    /// <summary>
    /// x must be a valid index into clipPaths.
    /// </summary>
    public void playSound(int x)
    {
        FMODUnity.RuntimeManager.PlayOneShot(clipPaths[x]);
        Debug.Log("Audio manager activated. This should not be happening!");
    }
    public void playSound(AudioClip x)
    {
        source.PlayOneShot(x);
        Debug.Log("Audio manager activated. This should not be happening!");
    }
    public void playSound(int x, float vol)
    {
        FMODUnity.RuntimeManager.PlayOneShot(clipPaths[x]);
        Debug.Log("Audio manager activated. This should not be happening!");
    }
}
