using UnityEngine;

/// <summary>
/// Sends this camera's output to renderTexture from Start. It needs a Camera on the same object.
/// </summary>
public class Set : MonoBehaviour
{
    public RenderTexture renderTexture;
	// Use this for initialization
	void Start ()
	{
 
        GetComponent<Camera>().targetTexture = renderTexture;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
