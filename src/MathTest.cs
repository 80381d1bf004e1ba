using UnityEngine;

/// <summary>
/// Holds two Inspector transform references; Start and Update are empty.
/// </summary>
public class MathTest : MonoBehaviour
{
    public Transform otherObject;
    public Transform otherObjectTarget;
    // Use this for initialization
    void Start()
    {
    }
    // Update is called once per frame
    void Update()
    {
    }
}
