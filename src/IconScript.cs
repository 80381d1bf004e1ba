using UnityEngine;

public class IconScript : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        // Removes the sprite renderer at runtime, so it is only visible in the editor.
        Destroy(GetComponent<SpriteRenderer>());
    }

    // Update is called once per frame
    void Update()
    {

    }
}
