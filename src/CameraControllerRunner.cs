/*
 * Holds a Transform reference for the inspector and has no behaviour of its own.
 */
using UnityEngine;
public class CameraControllerRunner : MonoBehaviour
{
    public Transform trackingTarget;
}
