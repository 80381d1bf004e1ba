/*
 * A ScriptableObject asset, created from the Assets menu, that holds camera tuning values:
 * tracking flags, scroll and zoom coefficients, margins and per-mode offsets.
 */
using UnityEngine;

[CreateAssetMenu]
public class CameraSettings : ScriptableObject
{
	public bool stayWithinBoundaries;

	public bool noTracking;

	public float scrollCoefX;

	public float scrollCoefY;

	public float scrollCoefZ;

	public float zoomCoef;

	public float minZoom;

	public float margin;

	public float playerMarginX;

	public float playerMarginY;

	public Vector3 offset;

	public Vector3 singlePlayerOffset;

	public Vector3 stockModeOffset;
}
