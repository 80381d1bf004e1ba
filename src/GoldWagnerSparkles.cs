using UnityEngine;

public class GoldWagnerSparkles : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        ParticleSystem particles = GetComponent<ParticleSystem>();
        // A non-spectating player in the gold room removes these sparkles at once, so only
        // spectators and players outside the room keep them.
        if (particles && NetworkManager.inGoldRoom && !NetworkManager.isSpectator)
        {
            Destroy(gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
