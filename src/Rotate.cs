using UnityEngine;

/// <summary>
/// Spins its transform by rotation degrees per second around each axis.
/// </summary>
public class Rotate : MonoBehaviour
{
    public Vector3 rotation;

    void Update()
    {
        transform.Rotate(rotation.x * Time.deltaTime, rotation.y * Time.deltaTime, rotation.z * Time.deltaTime);
    }
}
