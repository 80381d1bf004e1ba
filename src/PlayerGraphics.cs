/*
 * Empty MonoBehaviour component with no fields or behaviour of its own.
 */
using UnityEngine;

public class PlayerGraphics : MonoBehaviour 
{
}
