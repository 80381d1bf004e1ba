/*
 * Serializable map flags for the locked state and for enabled, which defaults to on.
 */
using UnityEngine;

[System.Serializable]
public class MapStatus
{
	public bool locked;
	public bool enabled = true;
}
