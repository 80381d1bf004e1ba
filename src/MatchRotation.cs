using UnityEngine;

public class MatchRotation : MonoBehaviour
{
    public Transform matchThis;

    // Update is called once per frame
    void Update()
    {
        // Copies world rotation every frame; matchThis must be assigned.
        transform.rotation = matchThis.rotation;
    }
}
