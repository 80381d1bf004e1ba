using UnityEngine;

/// <summary>
/// This shares a name with UnityEngine.Canvas, so files that use both need the full name.
/// </summary>
public class Canvas : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
