using UnityEngine;

/// <summary>
/// Marks a windmill, so ground detectors can count the time a tank spends on one.
/// </summary>
public class Windmill : MonoBehaviour
{
}
