using UnityEngine;

/// <summary>
/// Lays the level's background tiles out as a grid of copies of tile, centred on this object.
/// TerrainManager then shades each tile by how near it is to the ground. Every Rebuild starts from
/// an empty grid, so it runs again safely in the editor.
/// </summary>
[ExecuteInEditMode]
public class TileGenerator : MonoBehaviour {

	public GameObject tile;
	public int columns = 20;
	public int rows = 12;
	public Vector2 spacing = new Vector2(2, 2);

	public void Rebuild() {
		// The grid's old tiles go first; DestroyImmediate because this also runs in edit mode.
		for(int i = transform.childCount - 1; i >= 0; i--) {
			DestroyImmediate(transform.GetChild(i).gameObject);
		}
		if(tile == null) {
			return;
		}
		for(int y = 0; y < rows; y++) {
			for(int x = 0; x < columns; x++) {
				Vector3 local = new Vector3((x - (columns - 1) / 2f) * spacing.x, (y - (rows - 1) / 2f) * spacing.y, 0);
				GameObject t = Instantiate(tile, transform.TransformPoint(local), transform.rotation);
				t.transform.SetParent(transform, true);
				t.name = tile.name + " " + x + "," + y;
			}
		}
	}
}
