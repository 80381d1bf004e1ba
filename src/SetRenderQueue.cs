/*
 * Adds a Rendering/SetRenderQueue menu entry for a component with no behaviour.
 */
using UnityEngine;

[AddComponentMenu("Rendering/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour
{
	
}
