/*
 * Plays the emote particle system at the given index.
 */
using UnityEngine;

public class Emotes : MonoBehaviour {
    public ParticleSystem[] emotesParticles;
    public void Play(int x){
        emotesParticles[x].Play();
    }
}
