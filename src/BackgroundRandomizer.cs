using UnityEngine;

/// <summary>
/// Gives a background prop a random look each time the level is built: one of its child
/// variants is shown, and it may be mirrored and resized. TerrainManager hands every randomizer
/// the same System.Random.
/// </summary>
public class BackgroundRandomizer : MonoBehaviour {

	public float minScale = 1;
	public float maxScale = 1;

	Vector3 baseScale;
	bool scaleKept;

	public void Rebuild(System.Random rnd) {
		if(!scaleKept) {
			baseScale = transform.localScale;
			scaleKept = true;
		}

		// Only one child is shown, picked at random.
		int count = transform.childCount;
		if(count > 0) {
			int pick = rnd.Next(count);
			for(int i = 0; i < count; i++) {
				transform.GetChild(i).gameObject.SetActive(i == pick);
			}
		}

		float scale = Mathf.Lerp(minScale, maxScale, (float)rnd.NextDouble());
		float flip = rnd.Next(2) == 1 ? -1 : 1;
		transform.localScale = new Vector3(baseScale.x * scale * flip, baseScale.y * scale, baseScale.z);
	}
}
